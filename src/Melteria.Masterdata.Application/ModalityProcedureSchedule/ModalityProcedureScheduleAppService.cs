using Melteria.Masterdata.Args.ModalityProcedureSchedule;
using Melteria.Masterdata.Extensions;
using Melteria.Masterdata.Localization;
using Melteria.Masterdata.Modality;
using Melteria.Shared.Common;
using Microsoft.Extensions.Localization;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Content;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Features;

namespace Melteria.Masterdata.ModalityProcedureSchedule;

/// <summary>
/// The whole service is unavailable while the ModalityScheduling.Enable feature is off.
/// </summary>
[RequiresFeature("ModalityScheduling.Enable")]
public class ModalityProcedureScheduleAppService : ApplicationService, IModalityProcedureScheduleAppService
{
    private ModalityProcedureScheduleManager _manager =>
        LazyServiceProvider.LazyGetRequiredService<ModalityProcedureScheduleManager>();

    private IStringLocalizer<MasterdataResource> _localizer =>
        LazyServiceProvider.LazyGetRequiredService<IStringLocalizer<MasterdataResource>>();

    private IDistributedEventBus _distributedEventBus => LazyServiceProvider.LazyGetRequiredService<IDistributedEventBus>();

    /// <summary>
    /// Publishes a schedule change event for the specified modality to notify dependent services.
    /// </summary>
    private Task PublishScheduleChangedAsync(Guid modalityId)
    {
        return _distributedEventBus.PublishAsync(new ModalityScheduleChangedDistributedEto
        {
            TenantId = CurrentTenant.Id,
            ModalityId = modalityId
        });
    }

    /// <summary>
    /// Retrieves the details of a modality procedure schedule by its unique identifier and returns the result wrapped in
    /// a result DTO.
    /// </summary>
    /// <param name="id">The unique identifier of the modality procedure schedule to retrieve.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a <see
    /// cref="ResultDto{ModalityProcedureScheduleDto}"/> with the details of the specified modality procedure schedule. If
    /// the schedule is not found, the result may indicate failure or contain a null value.</returns>
    public async Task<ResultDto<ModalityProcedureScheduleDto>> GetAsync(Guid id)
    {
        // A missing schedule comes back as a failed ResultDto carrying the manager's errors.
        var result = await _manager.GetAsync(id);
        if (result.IsFailed)
        {
            return FluentResults.Result.Fail<ModalityProcedureScheduleDto>(result.Errors).ToResultDto();
        }
        var schedule = result.Value.ToModalityProcedureScheduleDto();
        return FluentResults.Result.Ok(schedule).ToResultDto();
    }

    /// <summary>
    /// Retrieves a filtered and paginated list of modality procedure schedules based on the specified query parameters.
    /// </summary>
    /// <param name="input">An object containing filtering, sorting, and paging options for the query. Properties may include search
    /// criteria, sort order, page number, and page size.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a result object with a paginated
    /// collection of modality procedure schedule data, including the total count of matching records.</returns>
    public async Task<ResultDto<PagedResultDto<ModalityProcedureScheduleDto>>> GetListAsync(ModalityProcedureScheduleGetListDto input)
    {
        var result = await _manager.CreateFilteredQuery(input.ToModalityProcedureScheduleCreateFilteredQueryArgs());
        var query = result.Value;
        // Counted before sorting and paging, so TotalCount covers every matching row, not just the
        // returned page.
        var totalCount = await AsyncExecuter.CountAsync(query);
        // With no sorting given, rows come ordered by Day, then Start.
        query = query.ApplySorting(string.IsNullOrWhiteSpace(input.Sorting) ? "Day,Start" : input.Sorting)
                     .ApplyPaging(input.SkipCount, input.MaxResultCount);
        var entities = await AsyncExecuter.ToListAsync(query);
        var dtos = new PagedResultDto<ModalityProcedureScheduleDto>
        {
            Items = entities.Select(x => x.ToModalityProcedureScheduleDto()).ToList(),
            TotalCount = totalCount
        };
        return FluentResults.Result.Ok(dtos).ToResultDto();
    }

    /// <summary>
    /// Creates a new modality procedure schedule using the specified input data.
    /// </summary>
    /// <remarks>If the input data is invalid or the creation process fails, the result will indicate
    /// failure and include error details.</remarks>
    /// <param name="input">The details for the modality procedure schedule to create, including procedure name, modality, and scheduling
    /// information.</param>
    /// <returns>A task that represents the asynchronous creation operation. The task result contains a <see
    /// cref="ResultDto{ModalityProcedureScheduleDto}"/> with the created schedule information if successful, or error
    /// details if the operation fails.</returns>
    public async Task<ResultDto<ModalityProcedureScheduleDto>> CreateAsync(CreateUpdateModalityProcedureScheduleDto input)
    {
        var entity = ModalityProcedureScheduleEntity.Create(input.ToCreateModalityProcedureScheduleArgs(GuidGenerator.Create()));

        var result = await _manager.CreateAsync(entity);

        if (result.IsFailed)
        {
            return FluentResults.Result.Fail<ModalityProcedureScheduleDto>(result.Errors).ToResultDto();
        }

        // Published only after a successful create, so failed writes raise no event.
        await PublishScheduleChangedAsync(result.Value.ModalityId);

        var schedule = result.Value.ToModalityProcedureScheduleDto();
        return FluentResults.Result.Ok(schedule).ToResultDto();
    }

    /// <summary>
    /// Updates an existing modality procedure schedule with the specified details.
    /// </summary>
    /// <remarks>If the specified schedule does not exist or the provided data is invalid, the operation
    /// will fail and no changes will be made. Check the returned result to determine success and to handle any
    /// validation or update errors.</remarks>
    /// <param name="id">The unique identifier of the modality procedure schedule to update.</param>
    /// <param name="input">An object containing the updated details for the modality procedure schedule. The properties in this object
    /// determine the new values for the schedule.</param>
    /// <returns>A task that represents the asynchronous update operation. The task result contains a <see
    /// cref="ResultDto{ModalityProcedureScheduleDto}"/> with the updated schedule information if the operation succeeds;
    /// otherwise, it contains details about the failure.</returns>
    public async Task<ResultDto<ModalityProcedureScheduleDto>> UpdateAsync(Guid id, CreateUpdateModalityProcedureScheduleDto input)
    {
        var entityResult = await _manager.GetAsync(id);
        if (entityResult.IsFailed)
        {
            return FluentResults.Result.Fail<ModalityProcedureScheduleDto>(entityResult.Errors).ToResultDto();
        }
        var entity = entityResult.Value;
        var result = await _manager.UpdateAsync(entity, input.ToUpdateModalityProcedureScheduleArgs());

        if (result.IsFailed)
        {
            return FluentResults.Result.Fail<ModalityProcedureScheduleDto>(result.Errors).ToResultDto();
        }

        // Uses the ModalityId from the updated entity, so the event names the modality the
        // schedule belongs to after the update.
        await PublishScheduleChangedAsync(result.Value.ModalityId);

        var schedule = result.Value.ToModalityProcedureScheduleDto();
        return FluentResults.Result.Ok(schedule).ToResultDto();
    }

    /// <summary>
    /// Deletes the modality procedure schedule with the specified identifier.
    /// </summary>
    /// <remarks>If the specified schedule does not exist, the operation will fail and return an error
    /// result. Ensure the identifier corresponds to an existing schedule before calling this method.</remarks>
    /// <param name="id">The unique identifier of the modality procedure schedule to delete.</param>
    /// <returns>A task that represents the asynchronous delete operation. The task result contains a <see
    /// cref="ResultDto"/> indicating whether the deletion was successful or if an error occurred.</returns>
    public async Task<ResultDto> DeleteAsync(Guid id)
    {
        // Loaded first because the event after deletion needs the ModalityId; an unknown id fails
        // here before anything is deleted.
        var entityResult = await _manager.GetAsync(id);
        if (entityResult.IsFailed)
        {
            return FluentResults.Result.Fail(entityResult.Errors).ToResultDto();
        }
        var entity = entityResult.Value;
        var result = await _manager.DeleteAsync(id);
        if (result.IsFailed)
        {
            return FluentResults.Result.Fail(result.Errors).ToResultDto();
        }

        await PublishScheduleChangedAsync(entity.ModalityId);

        return FluentResults.Result.Ok().ToResultDto();
    }

    /// <summary>
    /// Exports the procedure schedule for the specified modality to an Excel file and returns it as a remote stream.
    /// </summary>
    /// <param name="modalityId">The unique identifier of the modality whose procedure schedule is to be exported.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a remote stream of the generated
    /// Excel file named "procedure-schedule.xlsx" that includes the procedure schedule for the specified modality.</returns>
    public async Task<IRemoteStreamContent> ExportAsync(Guid modalityId)
    {
        var getFilteredModalityProcedureScheduleQuery = await _manager.CreateFilteredQuery(new ModalityProcedureScheduleCreateFilteredQueryArgs { ModalityId = modalityId });

        var modalityProcedureSchedules = (await AsyncExecuter.ToListAsync(getFilteredModalityProcedureScheduleQuery.Value))
                                                             .Select(x => x.ToModalityProcedureScheduleDto())
                                                             .ToList();
        // A fresh GUID per call keeps concurrent exports apart; the file is removed when the
        // returned stream is closed.
        var exportFilePath = Path.GetTempPath() + Guid.NewGuid().ToString() + ".xlsx";

        modalityProcedureSchedules.ExportModalityProcedureSchedulesToExcel(exportFilePath, _localizer);

        return new RemoteStreamContent(new FileStream(exportFilePath, FileMode.Open, FileAccess.Read, FileShare.None, 4096, FileOptions.DeleteOnClose), "procedure-schedule.xlsx");
    }

    /// <summary>
    /// Replaces the modality procedure schedules of a modality with the contents of an uploaded excel sheet.
    /// </summary>
    public async Task<ResultDto> UploadAsync(Guid modalityId, IRemoteStreamContent excelSheet)
    {
        var data = ExcelHelper.ParseXlsxFile(excelSheet.GetStream());

        var entities = new List<ModalityProcedureScheduleEntity>();
        foreach (var entry in data)
        {
            var serviceName = entry[_localizer["ServiceName"]].ToString() ?? string.Empty;
            // Rows with a blank service name are skipped without error.
            if (string.IsNullOrWhiteSpace(serviceName))
            {
                continue;
            }

            // A failed parse leaves serviceId as Guid.Empty, which GetInvalidField rejects as
            // ServiceId.
            Guid.TryParse(entry[_localizer["ServiceId"]].ToString(), out var serviceId);

            // Unparsable numbers come back as NaN, which fails every range check below.
            var day = ParseDouble(entry[_localizer["Day"]]);
            var start = ParseTime(entry[_localizer["StartTime"]]);
            var end = ParseTime(entry[_localizer["EndTime"]]);
            var maxCapacityPerHour = ParseDouble(entry[_localizer["MaxCapacityPerHour"]]);

            // The first invalid row ends the whole upload with error 412 naming the field; no
            // schedules are replaced.
            var invalidField = GetInvalidField(serviceId, day, start, end, maxCapacityPerHour);
            if (invalidField != null)
            {
                return FluentResults.Result
                    .Fail(_localizer["ErrorCode:Masterdata:412", invalidField, "ProcedureSchedule"].Value)
                    .ToResultDto();
            }

            // GetInvalidField has already bounded Day to 0..6 and capacity to 0..int.MaxValue, so
            // these casts cannot overflow; fractions truncate, e.g. 3.5 gives 3.
            entities.Add(ModalityProcedureScheduleEntity.Create(new CreateModalityProcedureScheduleArgs
            {
                Id = GuidGenerator.Create(),
                ModalityId = modalityId,
                ServiceId = serviceId,
                ServiceName = serviceName,
                Day = (byte)day,
                Start = start,
                End = end,
                MaxCapacityPerHour = (int)maxCapacityPerHour,
            }));
        }

        // All schedules of the modality are replaced; a sheet whose rows all have blank service
        // names passes an empty list.
        await _manager.ReplaceForModalityAsync(modalityId, entities);

        await PublishScheduleChangedAsync(modalityId);

        return FluentResults.Result.Ok().ToResultDto();
    }

    /// <summary>
    /// Returns the name of the first failing field in a fixed order, or null when the row is
    /// acceptable.
    /// </summary>
    private static string? GetInvalidField(Guid serviceId, double day, TimeSpan start, TimeSpan end, double maxCapacityPerHour)
    {
        if (serviceId == Guid.Empty)
        {
            return "ServiceId";
        }

        // Written as a negated range so NaN, for which every comparison is false, is rejected too.
        if (!(day >= 0 && day <= 6))
        {
            return "Day";
        }

        // The negated range rejects NaN and negatives; 2147483648 is above the bound and rejected.
        if (!(maxCapacityPerHour >= 0 && maxCapacityPerHour <= int.MaxValue))
        {
            return "MaxCapacityPerHour";
        }

        // End must be strictly after Start on the same day: 08:00 to 08:00 and 22:00 to 02:00 are
        // both rejected.
        if (end <= start)
        {
            return "End";
        }

        return null;
    }

    /// <summary>
    /// Unlike the performer import, which maps bad input to 0, this returns NaN so bad cells are
    /// reported instead of read as day 0 or capacity 0.
    /// </summary>
    private static double ParseDouble(object? value)
    {
        return double.TryParse(value?.ToString(), System.Globalization.NumberStyles.Any,
            System.Globalization.CultureInfo.InvariantCulture, out var parsed) ? parsed : double.NaN;
    }

    private static TimeSpan ParseTime(object? value)
    {
        var text = value?.ToString() ?? string.Empty;
        // TimeSpan.TryParse covers the "HH:mm" format produced by the export.
        if (TimeSpan.TryParse(text, System.Globalization.CultureInfo.InvariantCulture, out var parsed))
        {
            return parsed;
        }

        // Cells holding a full date-time keep only their time of day.
        if (DateTime.TryParse(text, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var dateTime))
        {
            return dateTime.TimeOfDay;
        }

        // An unreadable End becomes 00:00, which the End check then rejects, since End must be
        // after Start.
        return TimeSpan.Zero;
    }
}
