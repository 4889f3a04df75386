/*
 * Holds the state shared by both schedule kinds and a generic manager whose protected query helper
 * the concrete managers extend. ReplaceForModalityAsync swaps a modality's whole schedule set: it
 * removes every existing row for that modality and then inserts the given schedules one at a time.
 */
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Melteria.Masterdata;

public abstract class ModalityScheduleEntity : AggregateRoot<Guid>
{
    public Guid ModalityId { get; protected set; }
    public byte Day { get; protected set; }
    public TimeSpan Start { get; protected set; }
    public TimeSpan End { get; protected set; }
}

public abstract class ModalityScheduleManager<TEntity, TUpdateArgs>(IRepository<TEntity, Guid> repository)
    : EntityManager<TEntity, TUpdateArgs>(repository)
    where TEntity : ModalityScheduleEntity, IUpdatable<TUpdateArgs>
{
    protected async Task<IQueryable<TEntity>> CreateFilteredQuery(Guid? modalityId, byte? day)
        => (await Repository.GetQueryableAsync())
            .WhereIf(modalityId.HasValue, s => s.ModalityId == modalityId)
            .WhereIf(day.HasValue, s => s.Day == day);

    /// <summary>
    /// An empty list only clears the modality's schedules.
    /// </summary>
    public async Task ReplaceForModalityAsync(Guid modalityId, List<TEntity> schedules)
    {
        await Repository.DeleteManyAsync((await GetAllAsync(s => s.ModalityId == modalityId)).Value);
        foreach (var schedule in schedules)
        {
            await Repository.InsertAsync(schedule);
        }
    }
}
