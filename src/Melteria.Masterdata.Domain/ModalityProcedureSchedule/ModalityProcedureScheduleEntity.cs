/*
 * Models a weekly slot in which one service can be performed on a modality, with a cap per hour,
 * plus a manager for filtered queries. It follows the same pattern as the performer schedule:
 * Create fixes Id and ModalityId and then reuses Update for every other field.
 */
using FluentResults;
using Melteria.Masterdata.Args.ModalityProcedureSchedule;
using Volo.Abp.Domain.Repositories;


namespace Melteria.Masterdata.ModalityProcedureSchedule;

public class ModalityProcedureScheduleEntity : ModalityScheduleEntity, IUpdatable<UpdateModalityProcedureScheduleArgs>
{
    public Guid ServiceId { get; private set; }
    public string ServiceName { get; private set; }
    public int MaxCapacityPerHour { get; private set; }

    private ModalityProcedureScheduleEntity()
    {
    }

    public static ModalityProcedureScheduleEntity Create(CreateModalityProcedureScheduleArgs args)
    {
        var schedule = new ModalityProcedureScheduleEntity { Id = args.Id, ModalityId = args.ModalityId };
        schedule.Update(args);
        return schedule;
    }

    /// <summary>
    /// Copies all six fields verbatim from args, overwriting the inherited Day, Start and End.
    /// </summary>
    public void Update(UpdateModalityProcedureScheduleArgs args)
    {
        ServiceId = args.ServiceId;
        ServiceName = args.ServiceName;
        Day = args.Day;
        Start = args.Start;
        End = args.End;
        MaxCapacityPerHour = args.MaxCapacityPerHour;
    }
}

public class ModalityProcedureScheduleManager(IRepository<ModalityProcedureScheduleEntity, Guid> repository)
    : ModalityScheduleManager<ModalityProcedureScheduleEntity, UpdateModalityProcedureScheduleArgs>(repository)
{
    /// <summary>
    /// Starts from the shared modality and day filters and adds a ServiceId match only when one is
    /// given; the result is Ok even when nothing matches.
    /// </summary>
    public async Task<Result<IQueryable<ModalityProcedureScheduleEntity>>> CreateFilteredQuery(ModalityProcedureScheduleCreateFilteredQueryArgs args)
        => Result.Ok((await CreateFilteredQuery(args.ModalityId, args.Day)).WhereIf(args.ServiceId.HasValue, s => s.ServiceId == args.ServiceId));
}
