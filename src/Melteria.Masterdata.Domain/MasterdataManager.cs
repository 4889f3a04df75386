/*
 * Generic base for domain managers over Guid-keyed entities that wraps repository calls in
 * FluentResults, so derived managers return Result values. CreateAsync and DeleteAsync are virtual
 * so subclasses can publish events around them. The protected bulk helpers load or check each
 * entity and save it one at a time.
 */
using System.Linq.Expressions;
using FluentResults;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;

namespace Melteria.Masterdata;

public abstract class MasterdataManager<TEntity>(IRepository<TEntity, Guid> repository) : DomainService
    where TEntity : class, IEntity<Guid>
{
    protected IRepository<TEntity, Guid> Repository => repository;

    public async Task<Result<TEntity>> GetAsync(Guid id) => Result.Ok(await repository.GetAsync(id));

    public async Task<Result<IQueryable<TEntity>>> GetQueryableAsync() => Result.Ok(await repository.GetQueryableAsync());

    public virtual async Task<Result<TEntity>> CreateAsync(TEntity entity) => Result.Ok(await repository.InsertAsync(entity));

    public virtual async Task<Result> DeleteAsync(Guid id)
    {
        await repository.DeleteAsync(id);
        return Result.Ok();
    }

    protected async Task<Result<List<TEntity>>> GetAllAsync(Expression<Func<TEntity, bool>> predicate) => Result.Ok(await repository.GetListAsync(predicate));

    protected async Task<Result> UpsertAllAsync(IEnumerable<TEntity> entities)
    {
        foreach (var entity in entities)
        {
            // One lookup per entity decides between insert and update, so 50 entities cost 50
            // lookups plus 50 writes.
            if (await repository.FindAsync(entity.Id) == null)
            {
                await repository.InsertAsync(entity);
            }
            else
            {
                await repository.UpdateAsync(entity);
            }
        }
        return Result.Ok();
    }

    protected async Task<Result> UpdateAllAsync(Expression<Func<TEntity, bool>> predicate, Action<TEntity> update)
    {
        // Matching rows are loaded first, and the action runs on each loaded entity before that
        // entity is saved; zero matches returns Ok with no writes.
        foreach (var entity in await repository.GetListAsync(predicate))
        {
            update(entity);
            await repository.UpdateAsync(entity);
        }
        return Result.Ok();
    }
}
