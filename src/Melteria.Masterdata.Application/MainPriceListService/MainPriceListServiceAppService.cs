/*
 * Serves entries that price a service within a main price list. It handles single reads, paged
 * listing, creating one entry or many, price changes, deletion, Excel export and Excel import.
 * Each create loads the referenced price list and service through their managers, copies their
 * fields into value-object args, and builds the entry with MainPriceListServiceEntity.Create. The
 * entry then goes to MainPriceListServiceManager, whose FluentResults Result is turned into a
 * ResultDto. The import parses sheet rows in parallel into one shared bag under a lock, then saves
 * the bag in a single manager call keyed by the price list id.
 */
using FluentResults;
using Melteria.Masterdata.Args.MainPriceListService;
using Melteria.Masterdata.Extensions;
using Melteria.Masterdata.MainPriceList;
using Melteria.Masterdata.Localization;
using Melteria.Masterdata.Service;
using Melteria.Shared.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using System.Collections.Concurrent;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Content;
using Volo.Abp.Data;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Services;
using Volo.Abp.MultiTenancy;

namespace Melteria.Masterdata.MainPriceListService
{
    public class MainPriceListServiceAppService : ApplicationService, IMainPriceListServiceAppService
    {
        /// <summary>
        /// Resolved from LazyServiceProvider on each access. Besides error texts, it supplies the
        /// column headers used to index every parsed sheet row, so an uploaded sheet's headers must
        /// equal these localized strings or the row lookups fail.
        /// </summary>
        private IStringLocalizer<MasterdataResource> _localizer => LazyServiceProvider.LazyGetRequiredService<IStringLocalizer<MasterdataResource>>();

        private MainPriceListServiceManager _mainPriceListServiceManager => LazyServiceProvider.LazyGetRequiredService<MainPriceListServiceManager>();

        private MainPriceListManager _mainPriceListManager => LazyServiceProvider.LazyGetRequiredService<MainPriceListManager>();

        private ServiceManager _serviceManager => LazyServiceProvider.LazyGetRequiredService<ServiceManager>();

        public async Task<ResultDto<MainPriceListServiceDto>> GetAsync(Guid id)
        {
            // Value is read without checking IsFailed, so a failed lookup ends as the exception
            // FluentResults raises for the Value of a failed result, not as a failed ResultDto.
            MainPriceListServiceEntity result = (await _mainPriceListServiceManager.GetAsync(id)).Value;

            return Result.Ok(result.ToMainPriceListServiceDto()).ToResultDto();
        }

        public async Task<ResultDto<PagedResultDto<MainPriceListServiceDto>>> GetListAsync(MainPriceListServiceGetListDto input)
        {
            IQueryable<MainPriceListServiceEntity> filteredQuery = (await _mainPriceListServiceManager.GetQueryableByMainPriceListIdAsync(input.ToMainPriceListServiceCreateFilteredQueryArgs())).Value;

            // The count runs before sorting and paging, so TotalCount covers every filtered row
            // and not just the returned page.
            var totalCount = await AsyncExecuter.CountAsync(filteredQuery);

            // Client aliases become nested property paths, for example "serviceName desc" becomes
            // "Service.Name desc", so ApplySorting can resolve them on the entity.
            var sortKey = NormalizeSorting(input.Sorting);

            filteredQuery = filteredQuery.ApplySorting(sortKey);

            // Paging is applied after sorting, so SkipCount and MaxResultCount slice the sorted
            // order.
            filteredQuery = filteredQuery.

            ApplyPaging(input.SkipCount, input.MaxResultCount);

            var result = await AsyncExecuter.ToListAsync(filteredQuery);

            return Result.Ok(
            new PagedResultDto<MainPriceListServiceDto>
            {
                Items = [.. result.Select(x => x.ToMainPriceListServiceDto())],
                TotalCount = totalCount
            }).ToResultDto();
        }

        /// <summary>
        /// Only MainPriceListId is set on the filter, so the result is the ids of every service
        /// already priced in that list, with the other filters left at their defaults.
        /// </summary>
        public async Task<ResultDto<List<Guid>>> GetMainPriceListServiceSelectTwoListAsync(Guid mainPriceListId)
        {
            MainPriceListServiceGetListDto input = new()
            {
                MainPriceListId = mainPriceListId
            };

            // The projection to Service.Id is part of the query, so the database returns only ids
            // rather than whole entries.
            List<Guid> filteredGuids = await (await _mainPriceListServiceManager
                .GetQueryableByMainPriceListIdAsync(input.ToMainPriceListServiceCreateFilteredQueryArgs())).Value.Select(x => x.Service.Id).ToListAsync();

            return Result.Ok(filteredGuids).ToResultDto();
        }
        public async Task<ResultDto> CreateAsync(CreateUpdateMainPriceListServiceDto input)
        {
            // Both lookups read Value directly, so a missing price list or service throws here
            // before any entry is built.
            MainPriceListEntity mainPriceListEntity = (await _mainPriceListManager.GetAsync(input.MainPriceListId)).Value;
            ServiceEntity serviceEntity = (await _serviceManager.GetAsync(input.ServiceId)).Value;

            // The price list's id, code, name and status are copied into the entry as a snapshot
            // rather than kept as a reference to the entity.
            CreateMainPriceListValueObjectArgs mainPriceListValueObject = new CreateMainPriceListValueObjectArgs()
            {
                Id = mainPriceListEntity.Id,
                Code = mainPriceListEntity.Code,
                Name = mainPriceListEntity.Name,
                ActiveStatus = mainPriceListEntity.ActiveStatus
            };

            // ServiceGroup is dereferenced for its id and name, so the loaded service must carry a
            // group.
            CreateServiceValueObjectArgs serviceValueObject = new CreateServiceValueObjectArgs()
            {
                Id = serviceEntity.Id,
                Code = serviceEntity.Code,
                HISCode = serviceEntity.HISCode,
                Name = serviceEntity.Name,
                ServiceType = serviceEntity.ServiceType,
                SecondaryLanguageName = serviceEntity.SecondaryLanguageName,
                Taxable = serviceEntity.Taxable,
                Discountable = serviceEntity.Discountable,
                PreAuthorization = serviceEntity.PreAuthorization,
                Refundable = serviceEntity.Refundable,
                ServiceGroupId = serviceEntity.ServiceGroup.ServiceGroupId,
                ServiceGroupName = serviceEntity.ServiceGroup.ServiceGroupName,
                RequiredPerformaingPhyscian = serviceEntity.RequiredPerformaingPhyscian,
                DefaultReportingTime = serviceEntity.DefaultReportingTime,
                RequireLTRT = serviceEntity.RequireLTRT
            };

            // The id comes from GuidGenerator before persistence, so the manager receives a fully
            // formed entity.
            MainPriceListServiceEntity createdMainPriceListService = MainPriceListServiceEntity.Create(new CreateMainPriceListServiceArgs()
            {
                Id = GuidGenerator.Create(),
                ServicePrice = input.ServicePrice,
                ServiceReferencePrice = input.ServiceReferencePrice,
                MainPriceList = mainPriceListValueObject,
                Deposit = input.Deposit,
                Service = serviceValueObject
            });

            Result<MainPriceListServiceEntity> result = await _mainPriceListServiceManager.CreateAsync(createdMainPriceListService);

            // The manager's errors are passed through unchanged.
            if (result.IsFailed)
                return Result.Fail<MainPriceListServiceDto>(result.Errors).ToResultDto();

            return Result.Ok(result.ValueOrDefault.ToMainPriceListServiceDto()).ToResultDto();
        }

        public async Task<ResultDto> CreateManyAsync(List<CreateUpdateMainPriceListServiceDto> inputs)
        {
            // An empty list is rejected with a fixed, non-localized message before any lookup
            // runs.
            if (!inputs.Any())
                return Result.Fail("Input list cannot be empty").ToResultDto();

            List<MainPriceListServiceEntity> entities = [];
            // Inputs are resolved one after another, awaiting two lookups each. A failed lookup
            // throws and aborts the batch before anything is saved.
            foreach (var input in inputs)
            {
                MainPriceListEntity mainPriceListEntity = (await _mainPriceListManager.GetAsync(input.MainPriceListId)).Value;
                ServiceEntity serviceEntity = (await _serviceManager.GetAsync(input.ServiceId)).Value;

                CreateMainPriceListValueObjectArgs mainPriceListValueObject = new CreateMainPriceListValueObjectArgs()
                {
                    Id = mainPriceListEntity.Id,
                    Code = mainPriceListEntity.Code,
                    Name = mainPriceListEntity.Name,
                    ActiveStatus = mainPriceListEntity.ActiveStatus
                };

                CreateServiceValueObjectArgs serviceValueObject = new CreateServiceValueObjectArgs()
                {
                    Id = serviceEntity.Id,
                    Code = serviceEntity.Code,
                    HISCode = serviceEntity.HISCode,
                    Name = serviceEntity.Name,
                    SecondaryLanguageName = serviceEntity.SecondaryLanguageName,
                    ServiceType = serviceEntity.ServiceType,
                    Taxable = serviceEntity.Taxable,
                    Discountable = serviceEntity.Discountable,
                    PreAuthorization = serviceEntity.PreAuthorization,
                    Refundable = serviceEntity.Refundable,
                    ServiceGroupId = serviceEntity.ServiceGroup.ServiceGroupId,
                    ServiceGroupName = serviceEntity.ServiceGroup.ServiceGroupName,
                    RequiredPerformaingPhyscian = serviceEntity.RequiredPerformaingPhyscian,
                    DefaultReportingTime = serviceEntity.DefaultReportingTime,
                    RequireLTRT = serviceEntity.RequireLTRT
                };

                MainPriceListServiceEntity createdMainPriceListService = MainPriceListServiceEntity.Create(new CreateMainPriceListServiceArgs()
                {
                    Id = GuidGenerator.Create(),
                    ServicePrice = input.ServicePrice,
                    ServiceReferencePrice = input.ServiceReferencePrice,
                    MainPriceList = mainPriceListValueObject,
                    Deposit = input.Deposit,
                    Service = serviceValueObject
                });

                entities.Add(createdMainPriceListService);
            }

            // All built entries go to the manager in a single call, so it decides for the batch as
            // a whole whether they are stored.
            Result<List<MainPriceListServiceEntity>> result = await _mainPriceListServiceManager.CreateManyAsync(entities);

            if (result.IsFailed)
                return Result.Fail<List<MainPriceListServiceDto>>(result.Errors).ToResultDto();

            return Result.Ok(result.Value.Select(x => x.ToMainPriceListServiceDto()).ToList()).ToResultDto();
        }

        public async Task<ResultDto> UpdateAsync(Guid id, decimal newPrice, decimal newDeposit, decimal newReferencePrice)
        {
            // All three new values are handed to the manager together. On success only an empty Ok
            // is returned, not the updated entry.
            Result<MainPriceListServiceEntity> result = await _mainPriceListServiceManager.UpdateAsync(id, newPrice, newDeposit, newReferencePrice);

            if (result.IsFailed)
                return Result.Fail(result.Errors).ToResultDto();

            return Result.Ok().ToResultDto();
        }

        public async Task<ResultDto> RaiseMainPriceListServicesPriceAsync(Guid id, decimal raisePercentage)
        {
            // How the percentage is applied to the prices, and which entries are affected by id,
            // is decided by the manager. Only its success or errors come back.
            Result result = await _mainPriceListServiceManager.RaiseMainPriceListServicesPriceAsync(id, raisePercentage);

            if (result.IsFailed)
                return Result.Fail(result.Errors).ToResultDto();

            return Result.Ok().ToResultDto();
        }

        public async Task<ResultDto> DiscountMainPriceListServicesPriceAsync(Guid id, decimal discountPercentage)
        {
            // Mirrors the raise call: the manager applies the discount percentage and this method
            // only relays its errors.
            Result result = await _mainPriceListServiceManager.DiscountMainPriceListServicesPriceAsync(id, discountPercentage);

            if (result.IsFailed)
                return Result.Fail(result.Errors).ToResultDto();

            return Result.Ok().ToResultDto();
        }




        public async Task<ResultDto> DeleteAsync(Guid id)
        {
            // On success no payload is returned, only an empty Ok.
            Result result = await _mainPriceListServiceManager.DeleteAsync(id);

            if (result.IsFailed)
                return Result.Fail(result.Errors).ToResultDto();

            return Result.Ok().ToResultDto();
        }
        public async Task<IRemoteStreamContent> ExportAsync(MainPriceListServiceGetListDto input)
        {
            // The static cap and the requested count are both raised so GetListAsync returns every
            // filtered row in one page. The cap is set back to 1000 once both reads finish.
            LimitedResultRequestDto.MaxMaxResultCount = int.MaxValue;
            input.MaxResultCount = int.MaxValue;

            PagedResultDto<MainPriceListServiceDto> data = (await GetListAsync(input)).Value;

            // The whole service catalog is loaded as well and passed to the Excel helper alongside
            // the price list entries.
            List<ExportServiceToExcelDto> servicesData = await (await _serviceManager.GetQueryableAsync())
                .Value
                .Select(x => x.ToExportServiceToExcelDto())
                .ToListAsync();

            LimitedResultRequestDto.MaxMaxResultCount = 1000;

            // A new GUID in the name keeps concurrent exports from sharing a temp file.
            string filePath = Path.GetTempPath() + Guid.NewGuid().ToString() + ".xlsx";
            MainPriceListExcelHelper.ExportMainPriceListServicesToExcel(data.Items, servicesData, filePath, _localizer);
            // DeleteOnClose removes the temp file when the returned stream is disposed. The client
            // sees the fixed name data.xlsx whatever the temp path was.
            return new RemoteStreamContent(new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None, 4096, FileOptions.DeleteOnClose), "data.xlsx");
        }

        public async Task<ResultDto> UploadAsync(IRemoteStreamContent excelSheet)
        {
            var excelSheetData = ExcelHelper.ParseXlsxFile(excelSheet.GetStream());

            // Blank names are ignored, so rows without a price list name do not count toward the
            // single-list rule below.
            var distinctMainPriceLists = excelSheetData
            .Where(x => !string.IsNullOrWhiteSpace(x[_localizer["MainPriceListName"]].ToString()))
            .Select(x => x[_localizer["MainPriceListName"]].ToString())
            .Distinct()
            .ToList();

            // A sheet that names more than one price list is rejected with the localized
            // ErrorCode:Masterdata:423 text before anything is loaded or changed.
            if (distinctMainPriceLists.Count() > 1)
                return Result.Fail(base.L["ErrorCode:Masterdata:423"]).ToResultDto();

            // When no row names a list, an empty string is passed and the manager's lookup decides
            // the outcome.
            Result<MainPriceListEntity> result = await _mainPriceListManager.GetMainPriceListByNameAsync(distinctMainPriceLists.FirstOrDefault() ?? string.Empty);

            if (result.IsFailed)
                return Result.Fail(result.Errors).ToResultDto();

            MainPriceListEntity mainPriceListEntity = result.ValueOrDefault;

            Result<IQueryable<MainPriceListServiceEntity>> mainPriceListServicesQueryResult = await _mainPriceListServiceManager.GetQueryableAsync();

            // ToList materializes this list's existing entries, so the parallel loop scans memory
            // rather than issuing queries from several threads.
            var existingMainPriceListServices = mainPriceListServicesQueryResult.Value.Where(s => s.MainPriceList.Id == mainPriceListEntity.Id).ToList();

            var servicesToAddOrUpdate = new ConcurrentBag<MainPriceListServiceEntity>();

            // Every service is loaded once into a dictionary keyed by Id, so rows for services not
            // yet in the list are resolved without per-row queries.
            var existingServiceDictionary = await (await _serviceManager.GetQueryableAsync()).Value.ToDictionaryAsync(s => s.Id, s => s);

            // An exception thrown inside a row stops the loop and leaves Parallel.ForEach as an
            // AggregateException wrapping the UserFriendlyException. Nothing is saved in that
            // case, since saving happens after the loop.
            Parallel.ForEach(excelSheetData, row =>
            {
                // When the id cell does not parse, serviceId stays Guid.Empty.
                bool parsed = Guid.TryParse(row[_localizer["ServiceId"]].ToString(), out Guid serviceId);

                // A row that names a service but has an unparsable id is rejected. A row with a
                // blank name and a bad id goes on with Guid.Empty and is skipped when nothing
                // matches it.
                if (!string.IsNullOrWhiteSpace(row[_localizer["ServiceName"]].ToString()) && !parsed)
                    throw new UserFriendlyException(_localizer["IneligibleServiceNameForUpdate"]);

                // Looks up the existing entry for this service within the chosen price list.
                var existingService = existingMainPriceListServices.FirstOrDefault(s => s.Service.Id == serviceId);

                if (existingService != null)
                {
                    // The lock makes update, duplicate check and add one step. Without it, two
                    // rows for the same service could both pass the check, since ConcurrentBag
                    // alone only makes each Add safe.
                    lock (servicesToAddOrUpdate)
                    {
                        UpdateMainPriceListService(existingService, row);
                        CheckIfServiceIsDuplicated(servicesToAddOrUpdate, existingService);
                        servicesToAddOrUpdate.Add(existingService);
                    }
                }
                else
                {
                    // A service with no entry in this list but present in the catalog gets a new
                    // entry. A row whose id matches neither is dropped without error.
                    var serviceEntity = existingServiceDictionary.GetValueOrDefault(serviceId);

                    if (serviceEntity is not null)
                    {
                        // The entry is built outside the lock; only the duplicate check and the
                        // add are serialized.
                        var mainPriceListService = CreateMainPriceListService(mainPriceListEntity, serviceEntity, row);
                        lock (servicesToAddOrUpdate)
                        {
                            CheckIfServiceIsDuplicated(servicesToAddOrUpdate, mainPriceListService);
                            servicesToAddOrUpdate.Add(mainPriceListService);
                        }
                    }
                }
            });

            // The bag is copied into a list and handed over with the price list id, so the manager
            // receives both updated and new entries in one call.
            await _mainPriceListServiceManager.UpdateManyMainPriceServicesAsync(mainPriceListEntity.Id, [.. servicesToAddOrUpdate]);


            return Result.Ok().ToResultDto();
        }

        private void CheckIfServiceIsDuplicated(ConcurrentBag<MainPriceListServiceEntity> servicesToAddOrUpdate, MainPriceListServiceEntity entity)
        {
            // Linear scan over gathered entries by service id. For rows for services A, B, then A
            // again, the third row finds A and throws CannotImportDuplicateServices.
            if (servicesToAddOrUpdate.Any(s => s.Service.Id == entity.Service.Id))
                throw new UserFriendlyException(_localizer["CannotImportDuplicateServices"]);
        }

        private void UpdateMainPriceListService(MainPriceListServiceEntity existingService, Dictionary<string, object> row)
        {
            // Only the price and the reference price come from the sheet. The entry's deposit is
            // left as it was.
            decimal price = ParseDecimal(row[_localizer["ServicePrice"]]);
            decimal referencePrice = ParseDecimal(row[_localizer["ServiceReferencePrice"]]);

            existingService.UpdatePrice(price);
            existingService.SetReferencePrice(referencePrice);
        }

        private MainPriceListServiceEntity CreateMainPriceListService(MainPriceListEntity mainPriceListEntity, ServiceEntity serviceEntity, Dictionary<string, object> row)
        {
            // Deposit is not read from the sheet and is not set on the args below.
            decimal price = ParseDecimal(row[_localizer["ServicePrice"]]);
            decimal referencePrice = ParseDecimal(row[_localizer["ServiceReferencePrice"]]);

            CreateMainPriceListValueObjectArgs mainPriceListValueObject = new()
            {
                Id = mainPriceListEntity.Id,
                Code = mainPriceListEntity.Code,
                Name = mainPriceListEntity.Name,
                ActiveStatus = mainPriceListEntity.ActiveStatus
            };

            CreateServiceValueObjectArgs serviceValueObject = new()
            {
                Id = serviceEntity.Id,
                Code = serviceEntity.Code,
                HISCode = serviceEntity.HISCode,
                Name = serviceEntity.Name,
                SecondaryLanguageName = serviceEntity.SecondaryLanguageName,
                ServiceType = serviceEntity.ServiceType,
                Taxable = serviceEntity.Taxable,
                Discountable = serviceEntity.Discountable,
                PreAuthorization = serviceEntity.PreAuthorization,
                Refundable = serviceEntity.Refundable,
                ServiceGroupId = serviceEntity.ServiceGroup.ServiceGroupId,
                ServiceGroupName = serviceEntity.ServiceGroup.ServiceGroupName,
                RequiredPerformaingPhyscian = serviceEntity.RequiredPerformaingPhyscian,
                DefaultReportingTime = serviceEntity.DefaultReportingTime,
                RequireLTRT = serviceEntity.RequireLTRT
            };

            // The entry gets a fresh id from GuidGenerator and snapshots of the list and service
            // fields, the same as CreateAsync builds.
            return MainPriceListServiceEntity.Create(new CreateMainPriceListServiceArgs
            {
                Id = GuidGenerator.Create(),
                ServicePrice = price,
                ServiceReferencePrice = referencePrice,
                MainPriceList = mainPriceListValueObject,
                Service = serviceValueObject
            });
        }
        private decimal ParseDecimal(object value)
        {
            // Uses invariant culture, so "12.5" parses as 12.5 whatever the server culture. A null
            // or blank cell becomes an empty string, and decimal.Parse throws FormatException for
            // it.
            return decimal.Parse(value?.ToString() ?? string.Empty, System.Globalization.CultureInfo.InvariantCulture);
        }




        // Helper method to map sorting fields to nested properties
        private static string NormalizeSorting(string sorting)
        {
            // Null or empty input is handed to ApplySorting unchanged.
            if (sorting.IsNullOrEmpty())
            {
                return sorting; // No sorting provided
            }

            // Matching and replacing are case-insensitive and cover every occurrence, so
            // "ServiceName asc, serviceCode desc" becomes "Service.Name asc, Service.Code desc".
            // Each Replace runs once, so replaced text is not matched again by a later check.
            if (sorting.Contains("serviceHISCode", StringComparison.OrdinalIgnoreCase))
            {
                // Replace serviceHISCode with Service.HISCode
                sorting = sorting.Replace("serviceHISCode", "Service.HISCode", StringComparison.OrdinalIgnoreCase);
            }

            if (sorting.Contains("serviceName", StringComparison.OrdinalIgnoreCase))
            {
                // Replace serviceName with Service.Name
                sorting = sorting.Replace("serviceName", "Service.Name", StringComparison.OrdinalIgnoreCase);
            }
            if (sorting.Contains("serviceCode", StringComparison.OrdinalIgnoreCase))
            {
                // Replace serviceCode with Service.Code
                sorting = sorting.Replace("serviceCode", "Service.Code", StringComparison.OrdinalIgnoreCase);
            }

            if (sorting.Contains("serviceType", StringComparison.OrdinalIgnoreCase))
            {
                // Replace "serviceType" with "Service.ServiceType"
                sorting = sorting.Replace("serviceType", "Service.ServiceType", StringComparison.OrdinalIgnoreCase);
            }

            return sorting; // The sorting with every alias replaced
        }
    }
}
