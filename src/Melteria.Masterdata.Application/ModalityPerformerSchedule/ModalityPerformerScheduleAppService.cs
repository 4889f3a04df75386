/*
 * Serves listing, create, update, delete, Excel export and Excel import of performer schedules for
 * a modality, all behind the ModalityScheduling.Enable feature. Collaborators are resolved lazily,
 * filtering and persistence go through the manager, and entities become DTOs through the mapper.
 * Create, update, delete and import each publish a schedule-changed distributed event carrying the
 * current tenant and the modality after the change. Failed manager results come back as failed
 * result DTOs and publish no event. Import parses the sheet, resolves each performer against the
 * lookup catalog and validates every row before the modality's schedule is replaced in one call.
 */
using System.Globalization;
using FluentResults;
using Melteria.Masterdata.Args.ModalityPerformerSchedule;
using Melteria.Masterdata.Extensions;
using Melteria.Masterdata.Modality;
using Melteria.Shared.Common;
using Microsoft.Extensions.Localization;
using Melteria.Masterdata.Localization;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Content;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Features;

namespace Melteria.Masterdata.ModalityPerformerSchedule;

[RequiresFeature("ModalityScheduling.Enable")]
public class ModalityPerformerScheduleAppService
    : ApplicationService, IModalityPerformerScheduleAppService
{
    /// <summary>
    /// Resolved on first access through ABP's lazy service provider instead of constructor
    /// injection.
    /// </summary>
    private ModalityPerformerScheduleManager _manager => LazyServiceProvider.LazyGetRequiredService<ModalityPerformerScheduleManager>();

    private IStringLocalizer<MasterdataResource> _localizer => LazyServiceProvider.LazyGetRequiredService<IStringLocalizer<MasterdataResource>>();

    private IDistributedEventBus _distributedEventBus => LazyServiceProvider.LazyGetRequiredService<IDistributedEventBus>();

    private IPerformerLookup _performerLookup => LazyServiceProvider.LazyGetRequiredService<IPerformerLookup>();

    public async Task<ResultDto<List<PagedResultToSelectTwo.SelectTwoDto<Guid>>>> GetPerformerSelectTwoListAsync()
    {
        var performers = await _performerLookup.GetPerformingPhysicianSelectTwoListAsync();
        return Result.Ok(performers).ToResultDto();
    }

    /// <summary>
    /// Carries the tenant id with the modality so that consumers can tell whose schedule changed.
    /// </summary>
    private Task PublishScheduleChangedAsync(Guid modalityId) =>
        _distributedEventBus.PublishAsync(
            new ModalityScheduleChangedDistributedEto
            {
                TenantId = CurrentTenant.Id,
                ModalityId = modalityId
            });

    public async Task<ResultDto<ModalityPerformerScheduleDto>> GetAsync(Guid id)
    {
        var entity = (await _manager.GetAsync(id)).Value;
        return Result.Ok(ModalityPerformerScheduleMapper.ToModalityPerformerScheduleDto(entity)).ToResultDto();
    }

    public async Task<ResultDto<PagedResultDto<ModalityPerformerScheduleDto>>> GetListAsync(ModalityPerformerScheduleGetListDto input)
    {
        // The mapper copies the modality, physician and day filters from the list input.
        var filteredQuery = (await _manager.CreateFilteredQuery(input.ToModalityPerformerScheduleCreateFilteredQueryArgs())).Value;

        // Counted before sorting and paging, so the total covers every matching row and not just
        // one page.
        var totalCount = await AsyncExecuter.CountAsync(filteredQuery);

        // Without a sorting string the list is ordered by day and then by start time, so a week
        // reads in order.
        filteredQuery = filteredQuery
            .ApplySorting(string.IsNullOrWhiteSpace(input.Sorting) ? "Day,Start" : input.Sorting)
            .ApplyPaging(input.SkipCount, input.MaxResultCount);

        var items = await AsyncExecuter.ToListAsync(filteredQuery);

        return Result.Ok(new PagedResultDto<ModalityPerformerScheduleDto>
        {
            Items = items.Select(x => ModalityPerformerScheduleMapper.ToModalityPerformerScheduleDto(x)).ToList(),
            TotalCount = totalCount
        }).ToResultDto();
    }

    public async Task<ResultDto<ModalityPerformerScheduleDto>> CreateAsync(CreateUpdateModalityPerformerScheduleDto input)
    {
        // The id comes from ABP's GuidGenerator before the manager applies its own checks.
        var entity = ModalityPerformerScheduleEntity.Create(input.ToCreateModalityPerformerScheduleArgs(GuidGenerator.Create()));
        var result = await _manager.CreateAsync(entity);
        if (result.IsFailed)
        {
            return Result.Fail<ModalityPerformerScheduleDto>(result.Errors).ToResultDto();
        }

        // Uses the modality id of the entity the manager returned.
        await PublishScheduleChangedAsync(result.Value.ModalityId);
        return Result.Ok(result.Value.ToModalityPerformerScheduleDto()).ToResultDto();
    }

    public async Task<ResultDto<ModalityPerformerScheduleDto>> UpdateAsync(Guid id, CreateUpdateModalityPerformerScheduleDto input)
    {
        var entity = (await _manager.GetAsync(id)).Value;
        // The update args do not carry the input's ModalityId, so the event uses the saved
        // entity's modality.
        var result = await _manager.UpdateAsync(entity, input.ToUpdateModalityPerformerScheduleArgs());
        if (result.IsFailed)
        {
            return Result.Fail<ModalityPerformerScheduleDto>(result.Errors).ToResultDto();
        }

        await PublishScheduleChangedAsync(result.Value.ModalityId);
        return Result.Ok(result.Value.ToModalityPerformerScheduleDto()).ToResultDto();
    }

    public async Task<ResultDto> DeleteAsync(Guid id)
    {
        // Loaded before deletion so that its modality id is still known for the event afterwards.
        var entity = (await _manager.GetAsync(id)).Value;
        var result = await _manager.DeleteAsync(id);
        if (result.IsFailed)
        {
            return Result.Fail(result.Errors).ToResultDto();
        }

        await PublishScheduleChangedAsync(entity.ModalityId);
        return Result.Ok().ToResultDto();
    }

    public async Task<IRemoteStreamContent> ExportAsync(Guid modalityId)
    {
        var filteredQuery = (await _manager.CreateFilteredQuery(new ModalityPerformerScheduleCreateFilteredQueryArgs
        {
            ModalityId = modalityId
        })).Value;

        var items = (await AsyncExecuter.ToListAsync(filteredQuery)).Select(x => x.ToModalityPerformerScheduleDto()).ToList();
        // A fresh Guid keeps concurrent exports from sharing a file, and DeleteOnClose removes the
        // file once the returned stream is closed.
        var filePath = Path.GetTempPath() + Guid.NewGuid() + ".xlsx";
        items.ExportModalityPerformerSchedulesToExcel(filePath, _localizer);
        return new RemoteStreamContent(new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None, 4096, FileOptions.DeleteOnClose), "performer-schedule.xlsx");
    }

    public async Task<ResultDto> UploadAsync(Guid modalityId, IRemoteStreamContent excelSheet)
    {
        // Cells are looked up by localized header text, so an uploaded sheet needs the same
        // headers the export writes.
        var rows = ExcelHelper.ParseXlsxFile(excelSheet.GetStream());
        var catalog = await _performerLookup.GetPerformingPhysicianSelectTwoListAsync();
        var catalogIds = catalog.Select(p => p.Id).ToHashSet();
        // Maps trimmed performer names to ids case-insensitively and keeps only names that occur
        // once, so two catalog entries both named "Smith" leave "Smith" unresolvable by name.
        var uniqueTextToId = catalog
            .GroupBy(p => (p.Text ?? string.Empty).Trim(), StringComparer.OrdinalIgnoreCase)
            .Where(g => g.Count() == 1)
            .ToDictionary(g => g.Key, g => g.First().Id, StringComparer.OrdinalIgnoreCase);
        var entities = new List<ModalityPerformerScheduleEntity>();
        var unknownPerformers = new List<string>();
        var validator = new CreateUpdateModalityPerformerScheduleDtoValidator(_localizer);

        foreach (var row in rows)
        {
            // Rows with a blank name, such as trailing empty rows, are skipped without error.
            var performerName = row[_localizer["PerformerName"]].ToString() ?? string.Empty;
            if (string.IsNullOrWhiteSpace(performerName)) continue;
            // A parsed id is kept only if it is in the catalog. Otherwise the trimmed name is
            // tried, and if that fails too the name is recorded and the row skipped, so all
            // unknown names can be reported together.
            var rawId = Guid.TryParse(row[_localizer["PerformingPhysicianId"]].ToString(), out var parsedId) ? parsedId : Guid.Empty;
            Guid performerId;
            if (catalogIds.Contains(rawId)) performerId = rawId;
            else if (uniqueTextToId.TryGetValue(performerName.Trim(), out var mapped)) performerId = mapped;
            else { unknownPerformers.Add(performerName.Trim()); continue; }
            // Unreadable cells come back as 0 from ParseDouble.
            var dayValue = ParseDouble(row[_localizer["Day"]]);
            var capacityValue = ParseDouble(row[_localizer["MaxCapacityPerDay"]]);
            // Out-of-range numbers get values the validator rejects: day 300 becomes 255 and a
            // capacity beyond int range becomes -1. The casts truncate fractions, so 2.7 becomes
            // day 2.
            var input = new CreateUpdateModalityPerformerScheduleDto
            {
                ModalityId = modalityId, PerformingPhysicianId = performerId, PerformerName = performerName,
                Day = dayValue is >= 0 and <= byte.MaxValue ? (byte)dayValue : byte.MaxValue,
                Start = ParseTime(row[_localizer["StartTime"]]), End = ParseTime(row[_localizer["EndTime"]]),
                MaxCapacityPerDay = capacityValue is >= int.MinValue and <= int.MaxValue ? (int)capacityValue : -1
            };
            // The first invalid row ends the import with its messages, and nothing is saved.
            var validation = validator.Validate(input);
            if (!validation.IsValid)
            {
                return Result.Fail(validation.Errors.Select(e => e.ErrorMessage)).ToResultDto();
            }
            entities.Add(ModalityPerformerScheduleEntity.Create(input.ToCreateModalityPerformerScheduleArgs(GuidGenerator.Create())));
        }
        // Reached only when every resolvable row was valid. Any unknown name then fails the whole
        // import, each name listed once, and nothing is replaced.
        if (unknownPerformers.Count > 0)
        {
            return Result.Fail(_localizer["PerformerScheduleImport:UnknownPerformers", string.Join(", ", unknownPerformers.Distinct())].Value).ToResultDto();
        }
        // The parsed rows reach the manager together only after every row has passed.
        await _manager.ReplaceForModalityAsync(modalityId, entities);
        await PublishScheduleChangedAsync(modalityId);
        return Result.Ok().ToResultDto();
    }

    /// <summary>
    /// NumberStyles.Any with the invariant culture reads text such as "1,000.5" as 1000.5. Null or
    /// unparseable text becomes 0.
    /// </summary>
    private static double ParseDouble(object? value) => double.TryParse(value?.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var result) ? result : 0;

    /// <summary>
    /// Tries time text such as "08:30" first, which is the form the export writes. Next it tries a
    /// full date-time string and keeps only its time of day. Anything else becomes midnight, so a
    /// row with both times unreadable fails the End-after-Start rule.
    /// </summary>
    private static TimeSpan ParseTime(object? value)
    {
        var text = value?.ToString() ?? string.Empty;
        if (TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out var timeSpan)) return timeSpan;
        if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateTime)) return dateTime.TimeOfDay;
        return TimeSpan.Zero;
    }
}
