/*
 * Exposes modality-service links (records that pair a modality and a service with a time-consumed
 * value, an active flag and suspension notes) and returns FluentResults results wrapped as
 * ResultDto. All reads and writes of links go through ModalityServiceManager, while
 * ModalityManager and ServiceManager supply the related entities for checks, snapshots and
 * cross-lookups. Create copies snapshots of the modality and service into the creation args before
 * the entity is built. Upload reads an Excel sheet, matches each row to an existing link or a
 * known service, and hands the whole batch to UpdateManyModalityServicesAsync at once. Export
 * temporarily raises the static paging cap so it can fetch every row, writes a temp xlsx file and
 * streams it back.
 */
using FluentResults;
using Melteria.Masterdata.Args.ModalityService;
using Melteria.Masterdata.Extensions;
using Melteria.Masterdata.Localization;
using Melteria.Masterdata.Modality;
using Melteria.Masterdata.Service;
using Melteria.Shared.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Content;

namespace Melteria.Masterdata.ModalityService;
public class ModalityServiceAppService : ApplicationService, IModalityServiceAppService
{
    /// <summary>
    /// Managers are fetched from ABP's LazyServiceProvider on first use, so the class needs no
    /// constructor dependencies.
    /// </summary>
    private ModalityServiceManager _modalityServiceManager => LazyServiceProvider.LazyGetRequiredService<ModalityServiceManager>();
    private ServiceManager _serviceManager => LazyServiceProvider.LazyGetRequiredService<ServiceManager>();
    private ModalityManager _modalityManager => LazyServiceProvider.LazyGetRequiredService<ModalityManager>();
    /// <summary>
    /// The localized strings also serve as the column keys of the parsed Excel rows, so uploaded
    /// sheet headers must match the current culture's texts.
    /// </summary>
    private IStringLocalizer<MasterdataResource> _localizer => LazyServiceProvider.LazyGetRequiredService<IStringLocalizer<MasterdataResource>>();
    #region Abstract Functions
    /// <summary>
    /// Loads the link through the manager, reads its Value and maps it to the DTO.
    /// </summary>
    public async Task<ResultDto<ModalityServiceDto?>> GetAsync(Guid id)
    => Result.Ok<ModalityServiceDto?>((await _modalityServiceManager.GetAsync(id)).Value.ToModalityServiceDto()).ToResultDto();

    public async Task<ResultDto<PagedResultDto<ModalityServiceDto>>> GetListAsync(ModalityServiceGetListDto input)
    {
        var filteredQuery = (await _modalityServiceManager.CreateFilteredQuery(input.ToModalityServiceCreateFilteredQueryArgs())).Value;

        // The count is taken before sorting and paging, so TotalCount covers every match. For
        // example, 45 matches with SkipCount 20 and MaxResultCount 10 give TotalCount 45 and 10
        // Items.
        int totalCount = await AsyncExecuter.CountAsync(filteredQuery);

        filteredQuery = filteredQuery
            .ApplySorting(input.Sorting)
            .ApplyPaging(input.SkipCount, input.MaxResultCount);

        var items = await AsyncExecuter.ToListAsync(filteredQuery);

        var result = new PagedResultDto<ModalityServiceDto>()
        {
            Items = items.Select(x => x.ToModalityServiceDto()).ToList(),
            TotalCount = totalCount
        };

        return Result.Ok(result).ToResultDto();
    }

    public async Task<ResultDto<ModalityServiceDto>> CreateAsync(CreateModalityServiceDto input)
    {
        // The new link id is generated here and carried in the args into
        // ModalityServiceEntity.Create.
        CreateModalityServiceArgs args = input.ToCreateModalityServiceArgs(GuidGenerator.Create());

        var modality = await _modalityManager.GetAsync(input.ModalityId);
        if (modality.IsFailed)
        {
            // The localized 411 message is filled with the entity word and field name as format
            // arguments; the service check below uses the same pattern.
            return Result.Fail<ModalityServiceDto>(_localizer["ErrorCode:Masterdata:411", "modality", "ModalityId"]).ToResultDto();
        }
        // The entity stores a copied snapshot of the modality, not just its id.
        args.Modality = modality.Value.ToModalityServiceValueObjectArgs();

        var service = await _serviceManager.GetAsync(input.ServiceId);
        if (service.IsFailed)
        {
            return Result.Fail<ModalityServiceDto>(_localizer["ErrorCode:Masterdata:411", "service", "ServiceId"]).ToResultDto();
        }
        args.Service = service.Value.ToModalityServiceValueObjectArgs();

        var entity = ModalityServiceEntity.Create(args);

        // The entity is only built in memory above; if the manager fails to persist it, its errors
        // are passed through unchanged.
        var created = await _modalityServiceManager.CreateAsync(entity);
        if (created.IsFailed)
        {
            return Result.Fail<ModalityServiceDto>(created.Errors).ToResultDto();
        }

        return Result.Ok(created.ValueOrDefault.ToModalityServiceDto()).ToResultDto();
    }

    public async Task<ResultDto<ModalityServiceDto>> UpdateAsync(Guid id, UpdateModalityServiceDto input)
    {
        // Loads the current entity first, then applies the update args through the manager.
        var entity = (await _modalityServiceManager.GetAsync(id)).Value;
        var updates = input.ToUpdateModalityServiceArgs();

        var updated = await _modalityServiceManager.UpdateAsync(entity, updates);
        if (updated.IsFailed)
        {
            return Result.Fail<ModalityServiceDto>(updated.Errors).ToResultDto();
        }

        return Result.Ok(updated.ValueOrDefault.ToModalityServiceDto()).ToResultDto();
    }

    public async Task<ResultDto> DeleteAsync(Guid id)
    {
        // Success is returned once the manager call completes.
        await _modalityServiceManager.DeleteAsync(id);

        return Result.Ok().ToResultDto();
    }

    public async Task<IRemoteStreamContent> ExportAsync(ModalityServiceGetListDto input)
    {
        // MaxMaxResultCount is static and process-wide. It is lifted so the int.MaxValue page size
        // is accepted, then reset to 1000 after both queries.
        LimitedResultRequestDto.MaxMaxResultCount = int.MaxValue;
        input.MaxResultCount = int.MaxValue;
        var data = (await GetListAsync(input)).Value;
        // Every service is loaded and passed to the exporter alongside the link rows.
        var services = await (await _serviceManager.GetQueryableAsync()).Value.Select(x => x.ToExportServiceToExcelDto()).ToListAsync();
        LimitedResultRequestDto.MaxMaxResultCount = 1000;
        // A new GUID makes the temp file name unique per export.
        string filePath = Path.GetTempPath() + Guid.NewGuid().ToString() + ".xlsx";
        data.Items.ExportModalityServicesToExcel(services,filePath,_localizer);
        // DeleteOnClose removes the temp file when the caller disposes the stream, and the client
        // always sees the name data.xlsx.
        return new RemoteStreamContent(new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None, 4096, FileOptions.DeleteOnClose), "data.xlsx");
    }

    #endregion

    #region Custom Functions
    public async Task<ResultDto> UploadAsync(IRemoteStreamContent excelSheet)
    {
        // Each row becomes a dictionary keyed by header text.
        List<Dictionary<string, object>> excelSheetData = ExcelHelper.ParseXlsxFile(excelSheet.GetStream());

        // Collects the distinct non-blank modality names. Rows "CT", "CT" and blank give ["CT"]
        // and pass the check; "CT" and "MR" give two names and fail with error 421.
        List<string> modalities = excelSheetData
            .Where(x => !string.IsNullOrWhiteSpace(x[_localizer["ModalityName"]].ToString()))
            .Select(x => x[_localizer["ModalityName"]].ToString()).Distinct()
            .ToList();

        if (modalities.Count() > 1)
        {
            return Result.Fail(L["ErrorCode:Masterdata:421"]).ToResultDto();
        }

        //modality
        var modalityResult = await _modalityManager.GetModalityByNameAsync(modalities.FirstOrDefault() ?? string.Empty);
        // A failed name lookup ends the upload with that lookup's errors.
        if (modalityResult.IsFailed)
        {
            return Result.Fail(modalityResult.Errors).ToResultDto();
        }
        ModalityEntity modalityEntity = modalityResult.ValueOrDefault;

        //FetchServices
        var modalityServicesQueryResult = await _modalityServiceManager.GetQueryableAsync();
        // The modality's existing links are loaded into memory once, so each row can be matched
        // without a query.
        List<ModalityServiceEntity> existingModalityServices = modalityServicesQueryResult.Value.Where(s => s.Modality.Id == modalityEntity.Id).ToList();

        ConcurrentBag<ModalityServiceEntity> servicesToAddOrUpdate = new();
        // All services are keyed by id for rows that name a service with no link yet.
        var existingServiceDictionary = await (await _serviceManager.GetQueryableAsync()).Value.ToDictionaryAsync(s => s.Id, s => s);
   
        // Rows run in parallel. An exception thrown in the body stops the loop and surfaces as an
        // AggregateException, so nothing reaches the save below.
        Parallel.ForEach(excelSheetData, (row) =>
        {
            // If the id does not parse, serviceId stays at the Guid default. A row whose id
            // matches neither an existing link nor a known service falls through both branches and
            // is skipped.
            Guid.TryParse(row[_localizer["ServiceId"]].ToString(), out Guid serviceId);

            //invalid case
            if (!string.IsNullOrWhiteSpace(row[_localizer["ServiceName"]].ToString()) && !Guid.TryParse(row[_localizer["ServiceId"]].ToString(), out _))
            {
                throw new UserFriendlyException(_localizer["IneligibleServiceNameForUpdate"],
                      logLevel: LogLevel.Warning);
            }

            var existingService = existingModalityServices.FirstOrDefault(s => s.Service.Id == serviceId);

            if (existingService != null)
            {
                // The lock makes the entity update, the duplicate check and the add one atomic
                // step across threads.
                lock (servicesToAddOrUpdate)
                {
                    UpdateModalityService(existingService, row);
                    // The check runs before the add, so a second row for the same service throws
                    // CannotImportDuplicateServices.
                    CheckIfServiceIsDuplicated(servicesToAddOrUpdate, existingService);
                    servicesToAddOrUpdate.Add(existingService);
                }
            }
            else if (existingServiceDictionary.TryGetValue(serviceId, out var serviceEntity))
            {
                // The new entity is built outside the lock; only the check and add need to be
                // serialized.
                var newModalityService = CreateModalityService(modalityEntity, serviceEntity, row);
                lock (servicesToAddOrUpdate)
                {
                    CheckIfServiceIsDuplicated(servicesToAddOrUpdate, newModalityService);
                    servicesToAddOrUpdate.Add(newModalityService);
                }
            }
        });

        // Only rows that passed every check get here, and they are saved together under the
        // modality id.
        await _modalityServiceManager.UpdateManyModalityServicesAsync(modalityEntity.Id, servicesToAddOrUpdate.ToList());

        return Result.Ok().ToResultDto();
    }

    public async Task<ResultDto<ModalityServiceDto?>> GetModalityServiceWithRoomAndServiceIdAsync(Guid roomId, Guid serviceId)
    {
        var modalityQueryResult = await _modalityManager.GetQueryableAsync();
        if (modalityQueryResult.IsFailed)
        {
            return Result.Fail<ModalityServiceDto>(modalityQueryResult.Errors).ToResultDto();
        }
        // Collects the ids of modalities assigned to the room; modalities without a room are
        // excluded.
        var modalityIds = await modalityQueryResult.Value
                        .Where(r => r.Room != null && r.Room.RoomId == roomId)
                        .Select(m => m.Id)
                        .ToListAsync();

        // A room with no modalities ends the lookup with a failed result.
        if (!modalityIds.Any())
        {
            return Result.Fail<ModalityServiceDto>(modalityQueryResult.Errors).ToResultDto();
        }
        var queryable = await _modalityServiceManager.GetQueryableAsync();

        if (queryable.IsFailed)
        {
            return Result.Fail<ModalityServiceDto>(queryable.Errors).ToResultDto();
        }

        // No ordering is applied, so if several room modalities offer the service, the row the
        // database returns first wins. No match yields a successful result holding null.
        var modalityService = await queryable.Value
              .FirstOrDefaultAsync(x => modalityIds.Contains(x.Modality.Id) && x.Service.Id == serviceId);

        var modalityServiceDto = modalityService?.ToModalityServiceDto();

        return Result.Ok(modalityServiceDto).ToResultDto();
    }

    public async Task<ResultDto<List<Guid>>> GetModalityServicesIdsAsync(Guid modalityId)
    {
        var queryable = await _modalityServiceManager.GetQueryableAsync();
        if (queryable.IsFailed)
        {
            return Result.Fail<List<Guid>>(queryable.Errors).ToResultDto();
        }

        // Includes inactive links and does not remove duplicates.
        var serviceIds = await queryable.Value
                .Where(x => x.Modality.Id == modalityId)
                .Select(x => x.Service.Id).ToListAsync();

        return Result.Ok(serviceIds).ToResultDto();
    }

    public async Task<ResultDto<List<ModalityServiceDto>?>> GetRoomServicesAsync(Guid roomId)
    {
        var queryable = await _modalityManager.GetQueryableAsync();
        if (queryable.IsFailed)
        {
            return Result.Fail<List<ModalityServiceDto>>(queryable.Errors).ToResultDto();
        }

        // Room modality ids are materialized synchronously and then used in the IN filter below.
        var roomModalityIds = queryable.Value
          .Where(r => r.Room != null && r.Room.RoomId == roomId)
          .Select(m => m.Id).ToList();

        var servicesResult = await _serviceManager.GetQueryableAsync();
        if (servicesResult.IsFailed)
        {
            return Result.Fail<List<ModalityServiceDto>>(servicesResult.Errors).ToResultDto();
        }

        // ToList runs before the mapping, so the query is filtered in the database and the DTO
        // mapping runs in memory.
        return Result.Ok(
                (await _modalityServiceManager.GetQueryableAsync()).Value
                .Where(x => roomModalityIds.Contains(x.Modality.Id))
                .ToList()
                .Select(s => s.ToModalityServiceDto())
                .ToList())
            .ToResultDto();
    }

    private void UpdateModalityService(ModalityServiceEntity existingService, Dictionary<string, object>? row)
    {
        // Only the time-consumed column is changed on an existing link.
        decimal timeConsumed = ParseDecimal(row[_localizer["TimeConsumed"]]);
        existingService.UpdateTimeConsumed(timeConsumed);
    }

    private ModalityServiceEntity CreateModalityService(ModalityEntity modalityEntity, ServiceEntity serviceEntity, Dictionary<string, object>? row)
    {
        decimal timeConsumed = ParseDecimal(row[_localizer["TimeConsumed"]]);

        // The modality and service snapshots are copied field by field from the loaded entities.
        ModalityServiceModalityValueObjectArgs modality = new ModalityServiceModalityValueObjectArgs
        {
            Id = modalityEntity.Id,
            Code = modalityEntity.Code,
            Name = modalityEntity.Name,
            PatientMaxWeight = modalityEntity.PatientMaxWeight,
        };

        ModalityServiceValueObjectArgs service = new ModalityServiceValueObjectArgs
        {
            Id = serviceEntity.Id,
            Code = serviceEntity.Code,
            Name = serviceEntity.Name,
            SecondaryLanguageName = serviceEntity.SecondaryLanguageName,
            ExamGender = serviceEntity.ExamGender,
        };

        // Links created by upload always start active with a fresh id and empty suspension notes.
        var createModalityServiceArgs = new CreateModalityServiceArgs
        {
            Id = GuidGenerator.Create(),
            Modality = modality,
            Service = service,
            Active = true,
            TimeConsumed = timeConsumed,
            SuspensionNotes = string.Empty
        };

        return ModalityServiceEntity.Create(createModalityServiceArgs);
    }

    private void CheckIfServiceIsDuplicated(ConcurrentBag<ModalityServiceEntity> servicesToAddOrUpdate, ModalityServiceEntity entity)
    {
        // A linear scan by service id over what is already in the bag.
        if (servicesToAddOrUpdate.Any(s => s.Service.Id == entity.Service.Id))
        {
            throw new UserFriendlyException(_localizer["CannotImportDuplicateServices"],
                   logLevel: LogLevel.Warning);
        }
    }

    private decimal ParseDecimal(object value)
    {
        // Parsing uses the invariant culture, where ',' is a thousands separator: "12.5" gives
        // 12.5, "12,5" gives 125, and a null cell becomes an empty string, which throws
        // FormatException.
        return decimal.Parse(value?.ToString() ?? string.Empty, System.Globalization.CultureInfo.InvariantCulture);
    }

    public async Task<ResultDto<List<Guid>>> GetModalityIdsByServiceIdsAsync(List<Guid> serviceIds)
    {
        var queryable = await _modalityServiceManager.GetQueryableAsync();
        if (queryable.IsFailed)
        {
            return Result.Fail<List<Guid>>(queryable.Errors).ToResultDto();
        }

        // Returns one modality id per matching link, with inactive links and repeats included.
        var modalityIds = await queryable.Value
                .Where(x => serviceIds.Contains(x.Service.Id))
                .Select(x => x.Modality.Id).ToListAsync();

        return Result.Ok(modalityIds).ToResultDto();
    }

    public async Task<ResultDto<List<Guid>>> GetModalityGroupIdsByServiceIdsAsync(List<Guid> serviceIds)
    {
        var queryable = await _modalityServiceManager.GetQueryableAsync();
        if (queryable.IsFailed)
        {
            return Result.Fail<List<Guid>>(queryable.Errors).ToResultDto();
        }

        // Only active links count, and repeats are removed with Distinct.
        var modalityIds = await queryable.Value
                .Where(x => x.Active && serviceIds.Contains(x.Service.Id))
                .Select(x => x.Modality.Id)
                .Distinct()
                .ToListAsync();
        // With no modality ids, an empty list is returned without running the modality query.
        if(modalityIds.Count == 0)
        {
            return Result.Ok(new List<Guid>()).ToResultDto();
        }

        var modalityQueryResult = await _modalityManager.GetQueryableAsync();
        if (modalityQueryResult.IsFailed)
        {
            return Result.Fail<List<Guid>>(modalityQueryResult.Errors).ToResultDto();
        }

        // Maps each modality to its group and removes repeats. If services S1 and S2 link to
        // modalities M1 and M2, and both are in group G, the result is [G].
        var modalityGroupIds = await modalityQueryResult.Value
                .Where(x => modalityIds.Contains(x.Id))
                .Select(x => x.Group.ModalityGroupId).Distinct()
                .ToListAsync();

        return Result.Ok(modalityGroupIds).ToResultDto();
    }
    #endregion
}
