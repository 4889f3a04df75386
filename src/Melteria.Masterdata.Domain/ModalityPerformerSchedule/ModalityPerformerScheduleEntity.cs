/*
 * Models a weekly time slot in which one performing physician works on a modality, with a daily
 * capacity, plus a manager that builds filtered queries over these slots. Creation and update
 * share one assignment path, and the manager adds a physician filter on top of the base modality
 * and day filters.
 */
using FluentResults;
using Melteria.Masterdata.Args.ModalityPerformerSchedule;
using Volo.Abp.Domain.Repositories;

namespace Melteria.Masterdata.ModalityPerformerSchedule;

public class ModalityPerformerScheduleEntity : ModalityScheduleEntity, IUpdatable<UpdateModalityPerformerScheduleArgs>
{
    public Guid PerformingPhysicianId { get; private set; }
    public string PerformerName { get; private set; }
    public int MaxCapacityPerDay { get; private set; }

    private ModalityPerformerScheduleEntity()
    {
    }

    public static ModalityPerformerScheduleEntity Create(CreateModalityPerformerScheduleArgs args)
    {
        // Id and ModalityId are set only here; Update never changes them.
        var schedule = new ModalityPerformerScheduleEntity { Id = args.Id, ModalityId = args.ModalityId };
        // Reusing Update keeps the field copy in one place, so a new field in the args needs only
        // one assignment.
        schedule.Update(args);
        return schedule;
    }

    public void Update(UpdateModalityPerformerScheduleArgs args)
    {
        PerformingPhysicianId = args.PerformingPhysicianId;
        PerformerName = args.PerformerName;
        Day = args.Day;
        Start = args.Start;
        End = args.End;
        MaxCapacityPerDay = args.MaxCapacityPerDay;
    }
}

public class ModalityPerformerScheduleManager(IRepository<ModalityPerformerScheduleEntity, Guid> repository)
    : ModalityScheduleManager<ModalityPerformerScheduleEntity, UpdateModalityPerformerScheduleArgs>(repository)
{
    public async Task<Result<IQueryable<ModalityPerformerScheduleEntity>>> CreateFilteredQuery(ModalityPerformerScheduleCreateFilteredQueryArgs args)
        => Result.Ok((await CreateFilteredQuery(args.ModalityId, args.Day))
            .WhereIf(args.PerformingPhysicianId.HasValue, s => s.PerformingPhysicianId == args.PerformingPhysicianId));
}
