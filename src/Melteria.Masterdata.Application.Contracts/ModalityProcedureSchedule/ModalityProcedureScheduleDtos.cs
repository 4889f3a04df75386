/*
 * Procedure schedule contracts extend the shared modality schedule base types with a service and
 * an hourly capacity. The service interface adds nothing beyond the generic schedule operations.
 */
namespace Melteria.Masterdata.ModalityProcedureSchedule;

public record ModalityProcedureScheduleDto(Guid Id, Guid ModalityId, Guid ServiceId, string ServiceName, byte Day, TimeSpan Start, TimeSpan End,
    int MaxCapacityPerHour);

public class CreateUpdateModalityProcedureScheduleDto : CreateUpdateModalityScheduleDto
{
    public Guid ServiceId { get; set; }
    public string ServiceName { get; set; }
    /// <summary>
    /// Counted per hour, whereas performer schedules count per day.
    /// </summary>
    public int MaxCapacityPerHour { get; set; }
}

public class ModalityProcedureScheduleGetListDto : ModalityScheduleGetListDto
{
    public Guid? ServiceId { get; set; }
}

public interface IModalityProcedureScheduleAppService
    : IModalityScheduleAppService<ModalityProcedureScheduleDto, ModalityProcedureScheduleGetListDto, CreateUpdateModalityProcedureScheduleDto>;
