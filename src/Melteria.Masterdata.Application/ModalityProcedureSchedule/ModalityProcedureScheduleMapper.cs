/*
 * Static extension methods convert between schedule entities, the shared create/update DTO, the
 * list DTO and the argument objects the domain manager takes. They copy fields one to one, with no
 * validation or defaulting.
 */
using Melteria.Masterdata.Args.ModalityProcedureSchedule;
using Melteria.Masterdata.ModalityProcedureSchedule;

namespace Melteria.Masterdata.ModalityProcedureSchedule;

public static class ModalityProcedureScheduleMapper
{
    public static ModalityProcedureScheduleDto ToModalityProcedureScheduleDto(this ModalityProcedureScheduleEntity source)
    {
        return new ModalityProcedureScheduleDto(
            source.Id,
            source.ModalityId,
            source.ServiceId,
            source.ServiceName,
            source.Day,
            source.Start,
            source.End,
            source.MaxCapacityPerHour
        );
    }

    /// <summary>
    /// The id is passed in by the caller rather than read from the DTO; the app service supplies a
    /// freshly generated Guid.
    /// </summary>
    public static CreateModalityProcedureScheduleArgs ToCreateModalityProcedureScheduleArgs(
        this CreateUpdateModalityProcedureScheduleDto source, Guid id) => new()
        {
            Id = id,
            ModalityId = source.ModalityId,
            ServiceId = source.ServiceId,
            ServiceName = source.ServiceName,
            Day = source.Day,
            Start = source.Start,
            End = source.End,
            MaxCapacityPerHour = source.MaxCapacityPerHour
        };

    /// <summary>
    /// Unlike the create mapping, no id or ModalityId is copied here, so the DTO's ModalityId plays
    /// no part in an update.
    /// </summary>
    public static UpdateModalityProcedureScheduleArgs ToUpdateModalityProcedureScheduleArgs(
        this CreateUpdateModalityProcedureScheduleDto source) => new()
        {
            ServiceId = source.ServiceId,
            ServiceName = source.ServiceName,
            Day = source.Day,
            Start = source.Start,
            End = source.End,
            MaxCapacityPerHour = source.MaxCapacityPerHour
        };

    /// <summary>
    /// Only the modality, service and day filters are copied; the app service applies the list
    /// DTO's sorting, skip and max-result values separately, after counting.
    /// </summary>
    public static ModalityProcedureScheduleCreateFilteredQueryArgs ToModalityProcedureScheduleCreateFilteredQueryArgs(
        this ModalityProcedureScheduleGetListDto source) => new()
        {
            ModalityId = source.ModalityId,
            ServiceId = source.ServiceId,
            Day = source.Day
        };
}
