/*
 * Generic base for managers whose entities take an args object through IUpdatable. UpdateAsync
 * applies the args, saves through the repository and wraps the saved entity in an Ok result.
 * Subclasses override it to publish events around the save.
 */
using FluentResults;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Melteria.Masterdata;

public interface IUpdatable<in TUpdateArgs>
{
    void Update(TUpdateArgs args);
}

public abstract class EntityManager<TEntity, TUpdateArgs>(IRepository<TEntity, Guid> repository) : MasterdataManager<TEntity>(repository)
    where TEntity : class, IEntity<Guid>, IUpdatable<TUpdateArgs>
{
    public virtual async Task<Result<TEntity>> UpdateAsync(TEntity entity, TUpdateArgs args)
    {
        entity.Update(args);
        return Result.Ok(await Repository.UpdateAsync(entity));
    }
}
