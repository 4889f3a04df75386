/*
 * Argument shapes for creating, updating and filtering procedure schedules; creation adds the Id
 * and ModalityId, which Update never touches.
 */
namespace Melteria.Masterdata.Args.ModalityProcedureSchedule;

public class CreateModalityProcedureScheduleArgs : UpdateModalityProcedureScheduleArgs
{
    public Guid Id { get; set; }
    public Guid ModalityId { get; set; }
}

public class UpdateModalityProcedureScheduleArgs
{
    public Guid ServiceId { get; set; }
    public string ServiceName { get; set; }
    public byte Day { get; set; }
    public TimeSpan Start { get; set; }
    public TimeSpan End { get; set; }
    public int MaxCapacityPerHour { get; set; }
}

/// <summary>
/// A null property means that criterion is not applied.
/// </summary>
public class ModalityProcedureScheduleCreateFilteredQueryArgs
{
    public Guid? ModalityId { get; set; }
    public Guid? ServiceId { get; set; }
    public byte? Day { get; set; }
}
