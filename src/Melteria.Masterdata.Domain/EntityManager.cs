using FluentResults;
using Melteria.Masterdata.Args;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;

namespace Melteria.Masterdata;

public interface IUpdatable<in TUpdateArgs>
{
    void Update(TUpdateArgs args);
}

public abstract class EntityManager<TEntity, TUpdateArgs>(IRepository<TEntity, Guid> repository) : DomainService
    where TEntity : class, IEntity<Guid>, IUpdatable<TUpdateArgs>
{
    protected IRepository<TEntity, Guid> Repository { get; } = repository;

    public async Task<Result<TEntity>> GetAsync(Guid id) => Result.Ok(await Repository.GetAsync(id));

    public async Task<Result<IQueryable<TEntity>>> GetQueryableAsync() => Result.Ok(await Repository.GetQueryableAsync());

    public async Task<Result<TEntity>> CreateAsync(TEntity entity) => Result.Ok(await Repository.InsertAsync(entity));

    public virtual async Task<Result<TEntity>> UpdateAsync(TEntity entity, TUpdateArgs args)
    {
        entity.Update(args);
        return Result.Ok(await Repository.UpdateAsync(entity));
    }

    public async Task<Result> DeleteAsync(Guid id)
    {
        await Repository.DeleteAsync(id);
        return Result.Ok();
    }
}

public abstract class CodeNameManager<TEntity>(IRepository<TEntity, Guid> repository) : EntityManager<TEntity, CodeNameArgs>(repository)
    where TEntity : CodeNameEntity
{
    public async Task<Result<IQueryable<TEntity>>> CreateFilteredQuery(CodeNameFilterArgs args)
    {
        var query = (await Repository.GetQueryableAsync())
            .WhereIf(!string.IsNullOrWhiteSpace(args.Code), c => c.Code.Contains(args.Code))
            .WhereIf(!string.IsNullOrWhiteSpace(args.Name), c => c.Name.Contains(args.Name))
            .WhereIf(!string.IsNullOrWhiteSpace(args.SecondaryLanguageName), c => c.SecondaryLanguageName.Contains(args.SecondaryLanguageName))
            .WhereIf(!string.IsNullOrWhiteSpace(args.Description), c => c.Description.Contains(args.Description))
            .WhereIf(args.IsActive.HasValue, c => c.IsActive == args.IsActive);
        return Result.Ok(query);
    }
}
