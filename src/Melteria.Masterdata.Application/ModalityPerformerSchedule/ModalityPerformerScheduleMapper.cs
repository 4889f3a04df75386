/*
 * Copies fields between schedule entities, DTOs and domain argument objects as extension methods,
 * with no checks or conversions.
 */
using Melteria.Masterdata.Args.ModalityPerformerSchedule;

namespace Melteria.Masterdata.ModalityPerformerSchedule;

public static class ModalityPerformerScheduleMapper
{
    /// <summary>
    /// The constructor is positional and takes several Guid and TimeSpan arguments, so swapping two
    /// of them would still compile. The order must match the DTO's parameters.
    /// </summary>
    public static ModalityPerformerScheduleDto ToModalityPerformerScheduleDto(this ModalityPerformerScheduleEntity source) =>
        new ModalityPerformerScheduleDto(
            source.Id, source.ModalityId, source.PerformingPhysicianId, source.PerformerName,
            source.Day, source.Start, source.End, source.MaxCapacityPerDay);

    /// <summary>
    /// The caller supplies the id, and the app service takes it from GuidGenerator rather than from
    /// the DTO.
    /// </summary>
    public static CreateModalityPerformerScheduleArgs ToCreateModalityPerformerScheduleArgs(
        this CreateUpdateModalityPerformerScheduleDto source, Guid id) =>
        new()
        {
            Id = id, ModalityId = source.ModalityId, PerformingPhysicianId = source.PerformingPhysicianId,
            PerformerName = source.PerformerName, Day = source.Day, Start = source.Start,
            End = source.End, MaxCapacityPerDay = source.MaxCapacityPerDay
        };

    /// <summary>
    /// ModalityId is left out, so these args cannot move a schedule to another modality.
    /// </summary>
    public static UpdateModalityPerformerScheduleArgs ToUpdateModalityPerformerScheduleArgs(this CreateUpdateModalityPerformerScheduleDto source) =>
        new()
        {
            PerformingPhysicianId = source.PerformingPhysicianId, PerformerName = source.PerformerName,
            Day = source.Day, Start = source.Start, End = source.End, MaxCapacityPerDay = source.MaxCapacityPerDay
        };

    /// <summary>
    /// Only the modality, physician and day filters are copied. Sorting and paging stay on the
    /// input and are applied by the caller.
    /// </summary>
    public static ModalityPerformerScheduleCreateFilteredQueryArgs ToModalityPerformerScheduleCreateFilteredQueryArgs(
        this ModalityPerformerScheduleGetListDto source) =>
        new()
        {
            ModalityId = source.ModalityId,
            PerformingPhysicianId = source.PerformingPhysicianId,
            Day = source.Day
        };
}
