/*
 * Builds a filterable query over any lookup entity type. Each filter argument becomes a condition
 * only when it is supplied, and the query comes back unexecuted so callers can page, sort or
 * project it.
 */
using FluentResults;
using Melteria.Masterdata.Args.Shared;
using Volo.Abp.Domain.Repositories;

namespace Melteria.Masterdata;

public abstract class LookupManager<TEntity>(IRepository<TEntity, Guid> repository) : EntityManager<TEntity, UpdateLookupArgs>(repository)
    where TEntity : LookupEntity
{
    public async Task<Result<IQueryable<TEntity>>> CreateFilteredQuery(LookupCreateFilteredQueryArgs args)
    {
        // WhereIf adds its predicate only when its first argument is true; e.g. Name "lab" with
        // IsActive null matches both active and inactive rows whose name contains "lab".
        var query = (await Repository.GetQueryableAsync())
            .WhereIf(!string.IsNullOrWhiteSpace(args.Code), c => c.Code.Contains(args.Code))
            .WhereIf(!string.IsNullOrWhiteSpace(args.Name), c => c.Name.Contains(args.Name))
            .WhereIf(!string.IsNullOrWhiteSpace(args.SecondaryLanguageName), c => c.SecondaryLanguageName.Contains(args.SecondaryLanguageName))
            .WhereIf(!string.IsNullOrWhiteSpace(args.Description), c => c.Description.Contains(args.Description))
            .WhereIf(args.IsActive.HasValue, c => c.IsActive == args.IsActive);
        return Result.Ok(query);
    }
}
