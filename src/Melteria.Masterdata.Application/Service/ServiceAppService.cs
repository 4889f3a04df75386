/*
 * Serves service master-data records: single reads, a paged list, select and autocomplete lookups,
 * create, update and delete, and an Excel export and import. Most methods ask a manager for an
 * IQueryable, take the result's Value, project it into DTOs and wrap it with
 * Result.Ok(...).ToResultDto(). Create and update turn the referenced classification, service
 * group, body parts and required services into ServiceValueObjectsArgs snapshots (Id, Code, Name)
 * before the manager builds or changes the entity. Export raises the static
 * LimitedResultRequestDto.MaxMaxResultCount so that GetListAsync returns every row, then sets it
 * back to 1000. Upload reads rows keyed by localized column headers, validates each one, matches
 * existing services by name and saves everything through one UpdateManyServicesAsync call.
 */
using FluentResults;
using Melteria.Masterdata.Args.Service;
using Melteria.Masterdata.BodyPart;
using Melteria.Masterdata.Classification;
using Melteria.Masterdata.Enums;
using Melteria.Masterdata.Extensions;
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Masterdata.ServiceGroup;
using Microsoft.EntityFrameworkCore;
using Melteria.Shared.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Content;
using Melteria.Masterdata.Localization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Volo.Abp.Domain.Entities;

namespace Melteria.Masterdata.Service
{
    /// <summary>
    /// Each manager and the localizer are resolved through LazyServiceProvider when their property
    /// is read, so a method only requests the dependencies it actually uses.
    /// </summary>
    public class ServiceServiceAppService : ApplicationService, IServiceServiceAppService
    {
        /// <summary>
        /// Besides the user messages, this localizer supplies the Excel column header keys used to
        /// index upload rows, so changing a localized text such as "Code" or "Name" changes which
        /// column the import reads.
        /// </summary>
        private IStringLocalizer<MasterdataResource> _localizer => LazyServiceProvider.LazyGetRequiredService<IStringLocalizer<MasterdataResource>>();

        private ServiceManager _serviceManager => LazyServiceProvider.LazyGetRequiredService<ServiceManager>();

        private BodyPartManager _bodyPartManager => LazyServiceProvider.LazyGetRequiredService<BodyPartManager>();

        private ClassificationManager _classificationManager => LazyServiceProvider.LazyGetRequiredService<ClassificationManager>();
        private ServiceGroupManager _serviceGroupManager => LazyServiceProvider.LazyGetRequiredService<ServiceGroupManager>();

        /// <summary>
        /// Maps the entity from the manager result's Value to ServiceDto and wraps it as a
        /// successful result.
        /// </summary>
        public async Task<ResultDto<ServiceDto>> GetAsync(Guid id)
        {
            var service = await _serviceManager.GetAsync(id);

            var dto = ServiceMapper.ToServiceDto(service.Value);

            return Result.Ok(dto).ToResultDto();
        }

        public async Task<ResultDto<List<Guid>>> GetAdditionalRequiredServicesAsync(Guid id)
        {
            var query = (await _serviceManager.GetQueryableAsync()).Value;
            // Filters to the one service with this id that has at least one required service, then
            // flattens to those services' ids. An unknown id and a service with no required
            // services both give an empty list, not a failure.
            var additionalServicesId = await query.Where(x => x.Id == id && x.AdditionalRequiredServices.Count > 0)
                                                .SelectMany(c => c.AdditionalRequiredServices)
                                                .Select(s => s.AdditionalRequiredServiceId).ToListAsync();

            return Result.Ok(additionalServicesId).ToResultDto();
        }

        public async Task<ResultDto<List<ServicePreparationDto>>> GetPreparationsByServiceIdsAsync(List<Guid> serviceIds)
        {
            // A null or empty id list returns an empty list at once, without a database round
            // trip.
            if (serviceIds == null || !serviceIds.Any())
                return Result.Ok(new List<ServicePreparationDto>()).ToResultDto();

            var query = (await _serviceManager.GetQueryableAsync()).Value;

            // EF Core turns serviceIds.Contains into an SQL IN list. Ids with no matching service
            // are simply absent, and the order follows the database rather than the input list.
            var preparations = await query.Where(s => serviceIds.Contains(s.Id))
                .Select(s => new ServicePreparationDto(s.Id, s.Name, s.Preparation))
                .ToListAsync();

            return Result.Ok(preparations).ToResultDto();
        }

        public async Task<ResultDto<PagedResultDto<ServiceDto>>> GetListAsync(ServiceGetListDto input)
        {
            // The mapper converts the list input into filter args, and the manager returns the
            // query with those filters already applied.
            var filteredQuery = (await _serviceManager.CreateFilteredQuery(ServiceMapper.ToServiceCreateFilteredQueryArgs(input))).Value;

            // The count is taken before sorting and paging so that TotalCount covers the whole
            // filtered set. For example, with 45 matches, SkipCount 20 and MaxResultCount 10,
            // Items holds rows 21–30 and TotalCount is 45.
            var totalCount = await AsyncExecuter.CountAsync(filteredQuery);

            filteredQuery = filteredQuery.ApplySorting(input.Sorting);

            filteredQuery = filteredQuery.ApplyPaging(input.SkipCount, input.MaxResultCount);

            // Entities are loaded first and mapped to ServiceDto in memory afterwards.
            var items = await AsyncExecuter.ToListAsync(filteredQuery);

            var dto = new PagedResultDto<ServiceDto>
            {
                Items = items.Select(x => ServiceMapper.ToServiceDto(x)).ToList(),
                TotalCount = totalCount
            };

            return Result.Ok(dto).ToResultDto();
        }

        /// <summary>
        /// Returns every service as an id and name pair, with no filter and no paging.
        /// </summary>
        public async Task<ResultDto<List<SelectTwoDto<Guid>>>> GetServicesSelectTwoListAsync()
        {
            var query = (await _serviceManager.GetQueryableAsync()).Value;

            var items = await query
                .Select(c => new SelectTwoDto<Guid> { Id = c.Id, Text = c.Name }).ToListAsync();

            return Result.Ok(items).ToResultDto();
        }

        public async Task<ResultDto<PagedResultSelectDto<SelectTwoDto<Guid>>>> GetServicesForAutoCompleteAsync(string term)
        {
            // A null term becomes empty, and an empty term matches every service because
            // Contains("") is true.
            term ??= string.Empty;
            var query = (await _serviceManager.GetQueryableAsync()).Value;

            // Both sides are trimmed and lower-cased, so the match ignores case and surrounding
            // spaces. A service matches on Name or on a non-blank SecondaryLanguageName, and Text
            // always shows Name. For example, the term " Chest " becomes "chest" and matches "CT
            // Chest".
            var items = await query.Where(t => t.Name.Trim().ToLower().Contains(term.Trim().ToLower()) ||
            (!string.IsNullOrWhiteSpace(t.SecondaryLanguageName) && t.SecondaryLanguageName.Trim().ToLower().Contains(term.Trim().ToLower())))
            .Select(t => new SelectTwoDto<Guid> { Id = t.Id, Text = t.Name }).ToListAsync();

            // There is no paging here, so the total passed in is just the number of matches found.
            return Result.Ok(new PagedResultSelectDto<SelectTwoDto<Guid>>(items.Count(), items)).ToResultDto();
        }

        public async Task<ResultDto<List<SelectTwoDto<Guid>>>> GetServiceWithNoChildrenAsync()
        {
            var query = (await _serviceManager.GetQueryableAsync()).Value;

            // Keeps only services whose AdditionalRequiredServices collection is empty.
            var items = await query
                .Where(s => s.AdditionalRequiredServices.Count == 0)
                .Select(c => new SelectTwoDto<Guid>
                {
                    Id = c.Id,
                    Text = c.Name
                }).ToListAsync();

            return Result.Ok(items).ToResultDto();
        }

        public async Task<ResultDto<ServiceDto>> CreateAsync(CreateUpdateServiceDto input)
        {
            // Classification is optional. When ClassificationId is null it stays null and is
            // passed to the entity as null.
            Args.Service.ServiceValueObjectsArgs classification = null;

            if (input.ClassificationId != null)
            {
                // The referenced classification is loaded so that its Id, Code and Name can be
                // copied into the snapshot.
                var c = (await _classificationManager.GetAsync(input.ClassificationId.Value)).Value;

                classification = new Args.Service.ServiceValueObjectsArgs { Id = c.Id, Code = c.Code, Name = c.Name };
            }

            // Service group is mandatory, because ServiceGroupId is read directly with no null
            // check.
            var serviceGroup = (await _serviceGroupManager.GetAsync(input.ServiceGroupId)).Value;

            List<Args.Service.ServiceValueObjectsArgs> bodyParts = null;

            // When BodyPartIds is null, BodyParts stays null. Ids that match no body part are
            // dropped without an error, so the snapshot list can be shorter than the input.
            if (input.BodyPartIds is not null)
            {
                var query = (await _bodyPartManager.GetQueryableAsync()).Value;
                var items = query.Where(b => input.BodyPartIds.Contains(b.Id));

                // ServiceMapper.ToServiceValueObjectsArgs sits inside the EF query's Select
                // projection.
                bodyParts = await items.Select(b => ServiceMapper.ToServiceValueObjectsArgs(b)).ToListAsync();
            }

            List<Args.Service.ServiceValueObjectsArgs> requiresAdditionalServices = null;

            // Works like the body-part step but looks up other services. The result is passed as
            // Services, the required services of the new record.
            if (input.RequiresAdditionalServiceIds is not null)
            {
                var query = (await _serviceManager.GetQueryableAsync()).Value;
                var items = query.Where(b => input.RequiresAdditionalServiceIds.Contains(b.Id));

                requiresAdditionalServices = await items.Select(b => ServiceMapper.ToServiceValueObjectsArgs(b)).ToListAsync();
            }

            var newService = new CreateServiceArgs
            {
                Id = GuidGenerator.Create(),
                Code = input.Code,
                HISCode = input.HISCode,
                Name = input.Name,
                SecondaryLanguageName = input.SecondaryLanguageName,
                Description = input.Description,
                IsActive = input.IsActive,
                CheckAfter = input.CheckAfter,
                DefaultProcudureTime = input.DefaultProcudureTime,
                IsExtra = input.IsExtra,
                ReportCount = input.ReportCount,
                RequiredPerformaingPhyscian = input.RequiredPerformaingPhyscian,
                RequiresTechnician = input.RequiresTechnician,
                Preparation = input.Preparation,
                Warning = input.Warning,
                Classification = classification,
                ServiceGroup = new Args.Service.ServiceValueObjectsArgs { Id = serviceGroup.Id, Code = serviceGroup.Code, Name = serviceGroup.Name },
                ServiceType = input.ServiceType,
                Taxable = input.Taxable,
                Discountable = input.Discountable,
                PreAuthorization = input.PreAuthorization,
                Refundable = input.Refundable,
                BodyParts = bodyParts,
                ShowOnWorklist = input.ShowOnWorklist,
                RequireLTRT = input.RequireLTRT,
                ERPCode = input.ERPCode,
                TAXCode = input.TAXCode,
                SplitToRTAndLTWorkList = input.SplitToRTAndLTWorkList,
                PortableService = input.PortableService,
                ExamGender = input.ExamGender,
                RequireReportedReport = input.RequireReportedReport,
                ReportLevel = input.ReportLevel,
                RequireVerifiedReport = input.RequireVerifiedReport,
                Services = requiresAdditionalServices,
                DefaultReportingTime = input.DefaultReportingTime
            };

            // ServiceEntity.Create builds the entity from the args, and the manager then persists
            // it. A failed result's errors are returned as a failed ResultDto rather than thrown.
            var service = ServiceEntity.Create(newService);

            var result = await _serviceManager.CreateAsync(service);

            if (result.IsFailed)
                return Result.Fail<ServiceDto>(result.Errors).ToResultDto();

            return Result.Ok(ServiceMapper.ToServiceDto(result.ValueOrDefault)).ToResultDto();
        }

        public async Task<ResultDto<ServiceDto>> UpdateAsync(Guid id, CreateUpdateServiceDto input)
        {
            // Loads the existing entity first. The update args carry no Id, so the target is this
            // entity.
            var service = await _serviceManager.GetAsync(id);

            // Resolves the references the same way CreateAsync does, so a change to one method's
            // resolution usually belongs in the other as well.
            ServiceValueObjectsArgs classification = null;

            if (input.ClassificationId != null)
            {
                var c = (await _classificationManager.GetAsync(input.ClassificationId.Value)).Value;

                classification = new Args.Service.ServiceValueObjectsArgs { Id = c.Id, Code = c.Code, Name = c.Name };
            }

            var serviceGroup = (await _serviceGroupManager.GetAsync(input.ServiceGroupId)).Value;

            List<Args.Service.ServiceValueObjectsArgs> bodyParts = null;

            if (input.BodyPartIds is not null)
            {
                var query = (await _bodyPartManager.GetQueryableAsync()).Value;
                var items = query.Where(b => input.BodyPartIds.Contains(b.Id));

                bodyParts = await items.Select(b => ServiceMapper.ToServiceValueObjectsArgs(b)).ToListAsync();
            }

            List<Args.Service.ServiceValueObjectsArgs> requiresAdditionalServices = null;

            if (input.RequiresAdditionalServiceIds is not null)
            {
                // AsNoTracking means the change tracker does not track the services loaded here
                // only to build snapshots, unlike the tracked query in CreateAsync.
                var query = (await _serviceManager.GetQueryableAsync()).Value.AsNoTracking();
                var items = query.Where(b => input.RequiresAdditionalServiceIds.Contains(b.Id));

                requiresAdditionalServices = await items.Select(b => ServiceMapper.ToServiceValueObjectsArgs(b)).ToListAsync();
            }

            var updatedservice = new UpdateServiceArgs
            {
                Code = input.Code,
                HISCode = input.HISCode,
                Name = input.Name,
                SecondaryLanguageName = input.SecondaryLanguageName,
                Description = input.Description,
                IsActive = input.IsActive,
                CheckAfter = input.CheckAfter,
                DefaultProcudureTime = input.DefaultProcudureTime,
                IsExtra = input.IsExtra,
                ReportCount = input.ReportCount,
                RequiredPerformaingPhyscian = input.RequiredPerformaingPhyscian,
                RequiresTechnician = input.RequiresTechnician,
                Preparation = input.Preparation,
                Warning = input.Warning,
                Classification = classification,
                ServiceGroup = new Args.Service.ServiceValueObjectsArgs { Id = serviceGroup.Id, Code = serviceGroup.Code, Name = serviceGroup.Name },
                ServiceType = input.ServiceType,
                Taxable = input.Taxable,
                Discountable = input.Discountable,
                PreAuthorization = input.PreAuthorization,
                Refundable = input.Refundable,
                BodyParts = bodyParts,
                ShowOnWorklist = input.ShowOnWorklist,
                RequireLTRT = input.RequireLTRT,
                ERPCode = input.ERPCode,
                TAXCode = input.TAXCode,
                SplitToRTAndLTWorkList = input.SplitToRTAndLTWorkList,
                PortableService = input.PortableService,
                ExamGender = input.ExamGender,
                RequireReportedReport = input.RequireReportedReport,
                ReportLevel = input.ReportLevel,
                RequireVerifiedReport = input.RequireVerifiedReport,
                Services = requiresAdditionalServices,
                DefaultReportingTime = input.DefaultReportingTime
            };

            // The manager applies the args to the loaded entity. A failure is mapped to a failed
            // ResultDto, and on success the updated entity is mapped back to ServiceDto.
            var result = await _serviceManager.UpdateAsync(service.Value, updatedservice);

            if (result.IsFailed)
                return Result.Fail<ServiceDto>(result.Errors).ToResultDto();

            return Result.Ok(ServiceMapper.ToServiceDto(result.ValueOrDefault)).ToResultDto();
        }

        public async Task<ResultDto> DeleteAsync(Guid id)
        {
            // Success is reported once ServiceManager.DeleteAsync completes.
            await _serviceManager.DeleteAsync(id);

            return Result.Ok().ToResultDto();
        }

        public async Task<IRemoteStreamContent> ExportAsync(ServiceGetListDto input)
        {
            // MaxMaxResultCount is a static cap shared by every LimitedResultRequestDto. It is
            // raised before MaxResultCount is set to int.MaxValue so that the whole filtered set
            // comes back as one page.
            LimitedResultRequestDto.MaxMaxResultCount = int.MaxValue;

            input.MaxResultCount = int.MaxValue;

            // Reusing GetListAsync means the export applies the same filter and sorting as the
            // on-screen list.
            var pagedData = await GetListAsync(input);
            var data = pagedData.Value;

            var bodyPartsQuery = (await _bodyPartManager.GetQueryableAsync()).Value;
            // The full body part, classification and service group lists are loaded and passed to
            // the Excel helper together with the services.
            var bodyParts = await bodyPartsQuery.Select(x => BodyPartMapper.ToExportBodyPartToExcelDto(x)).ToListAsync();

            var classificationQuery = (await _classificationManager.GetQueryableAsync()).Value;
            var classification = await classificationQuery.Select(x => ClassificationMapper.ToExportClassificationToExcelDto(x)).ToListAsync();

            var serviceGroupQuery = (await _serviceGroupManager.GetQueryableAsync()).Value;
            var serviceGroups = await serviceGroupQuery.Select(x => ServiceGroupMapper.ToExportServiceGroupToExcelDto(x)).ToListAsync();

            // Each enum member becomes an Id and localized Name pair. The Id is its byte value and
            // the text comes from the key "GenderEnum:{value}", so a member with value 1 reads the
            // key "GenderEnum:1".
            var genders = Enum.GetValues(typeof(GenderEnum)).Cast<GenderEnum>().Select(x => new ExportEnumToExcelBaseDto
            {
                Id = (byte)x,
                Name = _localizer[$"{nameof(GenderEnum)}:{(byte)x}"]
            }).ToList();

            // Built the same way from ServiceTypeEnum with keys of the form
            // "ServiceTypeEnum:{value}".
            var types = Enum.GetValues(typeof(ServiceTypeEnum)).Cast<ServiceTypeEnum>().Select(x => new ExportEnumToExcelBaseDto
            {
                Id = (byte)x,
                Name = _localizer[$"{nameof(ServiceTypeEnum)}:{(byte)x}"]
            }).ToList();

            // The list has already been read, so the shared cap is set back to 1000 here.
            LimitedResultRequestDto.MaxMaxResultCount = 1000;

            // A new GUID in the temp path gives each export its own file name.
            var filePath = Path.GetTempPath() + Guid.NewGuid().ToString() + ".xlsx";

            ServiceExcelHelper.ExportServicesToExcel(
                data.Items.Select(x => ServiceMapper.ToExportFullServiceToExcelDto(x)).ToList(),
                bodyParts, classification,
                serviceGroups,
                genders,
                types,
                filePath,
                _localizer);

            // FileOptions.DeleteOnClose deletes the temp file when the returned stream is closed,
            // and FileShare.None blocks other opens while it is being read. The client receives it
            // as "data.xlsx".
            return new RemoteStreamContent(new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None, 4096, FileOptions.DeleteOnClose), "data.xlsx");
        }

        public async Task<ResultDto> UploadAsync(IRemoteStreamContent excelSheet)
        {
            // The helper returns one dictionary per sheet row, keyed by header text. Lookups below
            // use the localized header names as keys.
            var excelSheetData = ServiceExcelHelper.ParseServiceXlsxFile(excelSheet.GetStream());

            // Rows with a blank Code cell are dropped before validation, so they are neither
            // imported nor reported. A missing Code column makes the dictionary indexer throw
            // KeyNotFoundException.
            excelSheetData = excelSheetData.Where(row => !string.IsNullOrWhiteSpace(row[_localizer["Code"]]?.ToString())).ToList();

            var existingServicesQuery = (await _serviceManager.GetQueryableAsync()).Value;

            // All services are loaded into memory once so that each row can be matched by name
            // without another query.
            var existingServices = existingServicesQuery.ToList();

            var servicesToAddOrUpdate = new List<ServiceEntity>();

            var bodyPartQuery = (await _bodyPartManager.GetQueryableAsync()).Value;
            // Body parts, classifications and service groups are keyed by Id, so each row resolves
            // its references from memory.
            var existingBodyParts = await bodyPartQuery
                .ToDictionaryAsync(s => s.Id, s => s);

            var classificationQuery = (await _classificationManager.GetQueryableAsync()).Value;
            var existingClassifications = await classificationQuery
                .ToDictionaryAsync(s => s.Id, s => s);

            var serviceGroupQuery = (await _serviceGroupManager.GetQueryableAsync()).Value;
            var existingServiceGroups = await serviceGroupQuery
                .ToDictionaryAsync(s => s.Id, s => s);

            foreach (var row in excelSheetData)
            {
                // The first invalid row throws UserFriendlyException, which ends the import before
                // the batch save is reached.
                if (!ValidateRow(row, out string error))
                    throw new UserFriendlyException(error);

                // Parse cannot fail here because ValidateRow has already checked that this cell is
                // a Guid.
                var serviceGroupId = Guid.Parse(row[_localizer["ServiceGroupId"]].ToString());

                BodyPart.BodyPartEntity bodyPart = null;

                // A body part is optional. A blank or unparsable id, or one that matches no body
                // part, leaves bodyPart null without an error.
                if (!string.IsNullOrWhiteSpace(row[_localizer["BodyPartId"]]?.ToString())
                    && Guid.TryParse(row[_localizer["BodyPartId"]].ToString(), out Guid bodyPartId))
                {
                    existingBodyParts.TryGetValue(bodyPartId, out bodyPart);
                }

                Classification.ClassificationEntity classification = null;
                // A classification is resolved the same way: blank, unparsable or unknown ids
                // leave it null.
                if (!string.IsNullOrWhiteSpace(row[_localizer["ClassificationId"]]?.ToString())
                    && Guid.TryParse(row[_localizer["ClassificationId"]].ToString(), out Guid classificationId))
                {
                    existingClassifications.TryGetValue(classificationId, out classification);
                }

                // Rows whose service group id matches no existing group are skipped without an
                // error.
                if (existingServiceGroups.TryGetValue(serviceGroupId, out var serviceGroup))
                {
                    // Matching is by exact, case-sensitive Name equality. A row named "CT Chest"
                    // does not match an existing "ct chest" and therefore creates a new service.
                    var existingService = existingServices.FirstOrDefault(s => object.Equals(s.Name, row[_localizer["Name"]]?.ToString()));

                    ServiceEntity serviceEntity;

                    // Existing services are updated through the manager right away, while new ones
                    // are only built in memory here. Both kinds are saved by the batch call at the
                    // end.
                    if (existingService != null)
                        serviceEntity = await UpdateServiceAsync(bodyPart, classification, serviceGroup, existingService, row);
                    else
                        serviceEntity = CreateService(bodyPart, classification, serviceGroup, row);

                    // The duplicate check runs before the entity is added, so a second row with
                    // the same name throws and ends the import.
                    CheckIfServiceIsDuplicated(servicesToAddOrUpdate, serviceEntity);

                    servicesToAddOrUpdate.Add(serviceEntity);
                }
            }

            // Every created or updated entity collected from the sheet is passed to the manager in
            // a single call.
            await _serviceManager.UpdateManyServicesAsync(servicesToAddOrUpdate);

            return Result.Ok().ToResultDto();
        }

        /// <summary>
        /// Builds a new, unsaved entity from one sheet row. Convert turns a null cell into an empty
        /// string, false or 0. Boolean cells must hold text such as "True" or "False", because any
        /// other string makes Convert.ToBoolean throw FormatException.
        /// </summary>
        private ServiceEntity CreateService(Melteria.Masterdata.BodyPart.BodyPartEntity bodyPart,
        Classification.ClassificationEntity classification, Melteria.Masterdata.ServiceGroup.ServiceGroupEntity serviceGroup,
        Dictionary<string, object> row)
        {
            // A row supplies at most one body part, and the empty list becomes null in the args so
            // that no body parts are set.
            List<Args.Service.ServiceValueObjectsArgs> bodyParts = new();
            Args.Service.ServiceValueObjectsArgs classificationArg = null;

            if (bodyPart != null)
            {
                bodyParts.Add(ServiceMapper.ToServiceValueObjectsArgs(bodyPart));
            }

            if (classification != null)
            {
                classificationArg = new Melteria.Masterdata.Args.Service.ServiceValueObjectsArgs { Id = classification.Id, Code = classification.Code, Name = classification.Name };
            }

            var newEntity = new CreateServiceArgs()
            {
                Id = GuidGenerator.Create(),
                Code = Convert.ToString(row[_localizer["Code"]]),
                Name = Convert.ToString(row[_localizer["Name"]]),
                SecondaryLanguageName = Convert.ToString(row[_localizer["SecondaryLanguageName"]]),
                Description = Convert.ToString(row[_localizer["Description"]]),
                IsActive = Convert.ToBoolean(row[_localizer["IsActive"]]),
                HISCode = Convert.ToString(row[_localizer["HISCode"]]),
                IsExtra = Convert.ToBoolean(row[_localizer["IsExtra"]]),
                CheckAfter = Convert.ToInt32(row[_localizer["CheckAfter"]]),
                DefaultProcudureTime = Convert.ToDouble(row[_localizer["DefaultProcudureTime"]]),
                Preparation = Convert.ToString(row[_localizer["Preparation"]]),
                Warning = Convert.ToString(row[_localizer["Warning"]]),
                ReportCount = Convert.ToInt32(row[_localizer["ReportCount"]]),
                RequiredPerformaingPhyscian = Convert.ToBoolean(row[_localizer["RequiredPerformaingPhyscian"]]),
                Taxable = Convert.ToBoolean(row[_localizer["Taxable"]]),
                Discountable = Convert.ToBoolean(row[_localizer["Discountable"]]),
                PreAuthorization = Convert.ToBoolean(row[_localizer["PreAuthorization"]]),
                Refundable = Convert.ToBoolean(row[_localizer["Refundable"]]),
                ServiceType = (ServiceTypeEnum)Convert.ToByte(row[_localizer["ServiceTypeId"]]),
                ERPCode = Convert.ToString(row[_localizer["ERPCode"]]),
                TAXCode = Convert.ToString(row[_localizer["TAXCode"]]),
                SplitToRTAndLTWorkList = Convert.ToBoolean(row[_localizer["SplitToRTAndLTWorkList"]]),
                PortableService = ReadPortableService(row),
                ExamGender = (GenderEnum)Convert.ToByte(row[_localizer["ExamGenderId"]]),
                RequireReportedReport = false,
                ReportLevel = null,
                RequireVerifiedReport = Convert.ToBoolean(row[_localizer["RequireVerifiedReport"]]),
                ShowOnWorklist = Convert.ToBoolean(row[_localizer["ShowOnWorklist"]]),
                RequireLTRT = Convert.ToBoolean(row[_localizer["RequireLTRT"]]),
                BodyParts = bodyParts.Count > 0 ? bodyParts : null,
                Classification = classificationArg,
                ServiceGroup = new Melteria.Masterdata.Args.Service.ServiceValueObjectsArgs { Id = serviceGroup.Id, Code = serviceGroup.Code, Name = serviceGroup.Name },
                DefaultReportingTime = Convert.ToDecimal(row[_localizer["DefaultReportingTime"]])
            };

            return ServiceEntity.Create(newEntity);
        }

        /// <summary>
        /// Applies one sheet row to an existing entity through the manager and returns the updated
        /// entity from result.Value. RequireReportedReport, RequiresTechnician and the
        /// required-services list are copied from the existing entity because the row does not
        /// supply them.
        /// </summary>
        private async Task<ServiceEntity> UpdateServiceAsync(Melteria.Masterdata.BodyPart.BodyPartEntity bodyPart,
            Classification.ClassificationEntity classification, Melteria.Masterdata.ServiceGroup.ServiceGroupEntity serviceGroup,
            ServiceEntity existingService, Dictionary<string, object> row)
        {
            List<Melteria.Masterdata.Args.Service.ServiceValueObjectsArgs> bodyParts = new();
            Melteria.Masterdata.Args.Service.ServiceValueObjectsArgs classificationArg = null;

            if (bodyPart != null)
            {
                bodyParts.Add(ServiceMapper.ToServiceValueObjectsArgs(bodyPart));
            }

            if (classification != null)
            {
                classificationArg = new Melteria.Masterdata.Args.Service.ServiceValueObjectsArgs { Id = classification.Id, Code = classification.Code, Name = classification.Name };
            }

            var updatedArgs = new UpdateServiceArgs()
            {
                Code = Convert.ToString(row[_localizer["Code"]]),
                Name = Convert.ToString(row[_localizer["Name"]]),
                SecondaryLanguageName = Convert.ToString(row[_localizer["SecondaryLanguageName"]]),
                Description = Convert.ToString(row[_localizer["Description"]]),
                IsActive = Convert.ToBoolean(row[_localizer["IsActive"]]),
                HISCode = Convert.ToString(row[_localizer["HISCode"]]),
                IsExtra = Convert.ToBoolean(row[_localizer["IsExtra"]]),
                CheckAfter = Convert.ToInt32(row[_localizer["CheckAfter"]]),
                DefaultProcudureTime = Convert.ToDouble(row[_localizer["DefaultProcudureTime"]]),
                Preparation = Convert.ToString(row[_localizer["Preparation"]]),
                Warning = Convert.ToString(row[_localizer["Warning"]]),
                ReportCount = Convert.ToInt32(row[_localizer["ReportCount"]]),
                RequiredPerformaingPhyscian = Convert.ToBoolean(row[_localizer["RequiredPerformaingPhyscian"]]),
                Taxable = Convert.ToBoolean(row[_localizer["Taxable"]]),
                Discountable = Convert.ToBoolean(row[_localizer["Discountable"]]),
                PreAuthorization = Convert.ToBoolean(row[_localizer["PreAuthorization"]]),
                Refundable = Convert.ToBoolean(row[_localizer["Refundable"]]),
                ServiceType = (ServiceTypeEnum)Convert.ToByte(row[_localizer["ServiceTypeId"]]),
                ERPCode = Convert.ToString(row[_localizer["ERPCode"]]),
                TAXCode = Convert.ToString(row[_localizer["TAXCode"]]),
                SplitToRTAndLTWorkList = Convert.ToBoolean(row[_localizer["SplitToRTAndLTWorkList"]]),
                PortableService = ReadPortableService(row),
                ExamGender = (GenderEnum)Convert.ToByte(row[_localizer["ExamGenderId"]]),
                RequireReportedReport = existingService.RequireReportedReport,
                RequiresTechnician = existingService.RequiresTechnician,
                ReportLevel = Convert.ToByte(row[_localizer["ServiceTypeId"]]) == (byte)ServiceTypeEnum.Radiology ?
                    (existingService.ReportLevel == null ? ReportStatusEnum.Interpreted : existingService.ReportLevel)
                    : null,
                RequireVerifiedReport = Convert.ToBoolean(row[_localizer["RequireVerifiedReport"]]),
                ShowOnWorklist = Convert.ToBoolean(row[_localizer["ShowOnWorklist"]]),
                RequireLTRT = Convert.ToBoolean(row[_localizer["RequireLTRT"]]),
                BodyParts = bodyParts.Count > 0 ? bodyParts : null,
                Classification = classificationArg,
                ServiceGroup = new Melteria.Masterdata.Args.Service.ServiceValueObjectsArgs { Id = serviceGroup.Id, Code = serviceGroup.Code, Name = serviceGroup.Name },
                Services = existingService.AdditionalRequiredServices.Any()
                    ? existingService.AdditionalRequiredServices.Select(x => new Melteria.Masterdata.Args.Service.ServiceValueObjectsArgs()
                            { Id = x.AdditionalRequiredServiceId, Code = x.Code, Name = x.Name }).ToList()
                    : new List<Melteria.Masterdata.Args.Service.ServiceValueObjectsArgs>(),
                DefaultReportingTime = Convert.ToDecimal(row[_localizer["DefaultReportingTime"]]),
            };

            var result = await _serviceManager.UpdateAsync(existingService, updatedArgs);

            return result.Value;
        }

        /// <summary>
        /// Compares only by exact Name against the entities gathered so far from the same sheet.
        /// </summary>
        private void CheckIfServiceIsDuplicated(List<ServiceEntity> servicesToAddOrUpdate, ServiceEntity entity)
        {
            if (servicesToAddOrUpdate.Any(s => s.Name == entity.Name))
                throw new UserFriendlyException(_localizer["CannotImportDuplicateServices"]);
        }

        private bool ReadPortableService(Dictionary<string, object> row)
        {
            // Reads the "PortableService" column when it is present and otherwise falls back to
            // "PortalService". If neither exists, the indexer throws KeyNotFoundException.
            var value = row.TryGetValue(_localizer["PortableService"], out object portableService) ? portableService : row[_localizer["PortalService"]];

            return Convert.ToBoolean(value);
        }

        /// <summary>
        /// Checks run in a fixed order and return the first failing message. A missing column
        /// throws KeyNotFoundException instead of returning false, and the other numeric and
        /// boolean cells are not checked here, so a bad value can still throw during conversion.
        /// </summary>
        private bool ValidateRow(Dictionary<string, object> row, out string error)
        {
            error = string.Empty;

            // ServiceGroupId must be a parsable Guid, because the import later calls Guid.Parse on
            // it without a guard.
            if (string.IsNullOrWhiteSpace(row[_localizer["ServiceGroupId"]]?.ToString())
                || !Guid.TryParse(row[_localizer["ServiceGroupId"]]?.ToString(), out Guid _))
            {
                error = _localizer["IneligibleServiceGroupNameForUpdate"];
                return false;
            }

            // ServiceTypeId must parse as a byte (0–255). For example, "300" fails and yields
            // IneligibleServiceTypeNameForUpdate.
            if (string.IsNullOrWhiteSpace(row[_localizer["ServiceTypeId"]]?.ToString())
                || !byte.TryParse(row[_localizer["ServiceTypeId"]]?.ToString(), out byte _))
            {
                error = _localizer["IneligibleServiceTypeNameForUpdate"];
                return false;
            }

            if (string.IsNullOrWhiteSpace(row[_localizer["ExamGenderId"]]?.ToString())
                || !byte.TryParse(row[_localizer["ExamGenderId"]]?.ToString(), out byte _))
            {
                error = _localizer["IneligibleGenderNameForUpdate"];
                return false;
            }

            // The name is required because it is the key for matching existing services and for
            // detecting duplicates within the sheet.
            if (string.IsNullOrWhiteSpace(row[_localizer["Name"]]?.ToString()))
            {
                error = _localizer["IneligibleServiceNameForUpdate"];
                return false;
            }

            return true;
        }
    }
}
