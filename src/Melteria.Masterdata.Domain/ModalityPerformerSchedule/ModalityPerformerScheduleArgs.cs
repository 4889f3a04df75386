/*
 * Argument shapes for creating, updating and filtering performer schedules; creation extends
 * update with the Id and ModalityId, which Update never changes.
 */
namespace Melteria.Masterdata.Args.ModalityPerformerSchedule;

public class CreateModalityPerformerScheduleArgs : UpdateModalityPerformerScheduleArgs
{
    public Guid Id { get; set; }
    public Guid ModalityId { get; set; }
}

public class UpdateModalityPerformerScheduleArgs
{
    public Guid PerformingPhysicianId { get; set; }
    public string PerformerName { get; set; }
    public byte Day { get; set; }
    public TimeSpan Start { get; set; }
    public TimeSpan End { get; set; }
    public int MaxCapacityPerDay { get; set; }
}

/// <summary>
/// Each null property leaves that criterion out of the query.
/// </summary>
public class ModalityPerformerScheduleCreateFilteredQueryArgs
{
    public Guid? ModalityId { get; set; }
    public Guid? PerformingPhysicianId { get; set; }
    public byte? Day { get; set; }
}
