/*
 * Performer schedule contracts extend the shared modality schedule base types with a performing
 * physician and a per-day capacity. The service inherits the generic schedule CRUD, export and
 * upload operations and adds a performer dropdown list.
 */
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;

namespace Melteria.Masterdata.ModalityPerformerSchedule;

public record ModalityPerformerScheduleDto(Guid Id, Guid ModalityId, Guid PerformingPhysicianId, string PerformerName, byte Day, TimeSpan Start,
    TimeSpan End, int MaxCapacityPerDay);

public class CreateUpdateModalityPerformerScheduleDto : CreateUpdateModalityScheduleDto
{
    public Guid PerformingPhysicianId { get; set; }
    public string PerformerName { get; set; }
    /// <summary>
    /// Capacity here is counted per day, while procedure schedules count per hour.
    /// </summary>
    public int MaxCapacityPerDay { get; set; }
}

public class ModalityPerformerScheduleGetListDto : ModalityScheduleGetListDto
{
    public Guid? PerformingPhysicianId { get; set; }
}

public interface IModalityPerformerScheduleAppService
    : IModalityScheduleAppService<ModalityPerformerScheduleDto, ModalityPerformerScheduleGetListDto, CreateUpdateModalityPerformerScheduleDto>
{
    Task<ResultDto<List<SelectTwoDto<Guid>>>> GetPerformerSelectTwoListAsync();
}
