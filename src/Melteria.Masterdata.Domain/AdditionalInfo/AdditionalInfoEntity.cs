/*
 * Stores additional info values as aggregates and handles them in bulk. Create copies every field
 * of CreateAdditionalInfoArgs, including the caller-supplied Id, into an instance made through the
 * private constructor. The manager then inserts, queries and deletes those instances through the
 * repository it hands to MasterdataManager.
 */
using FluentResults;
using Melteria.Masterdata.Args.AdditionalInfo;
using Melteria.Masterdata.Enums;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Melteria.Masterdata.AdditionalInfo;

public class AdditionalInfoEntity : AggregateRoot<Guid>
{
    public string AdditionalInfoValue { get; private set; }
    public string EntityType { get; private set; }
    public Guid EntityTypeId { get; private set; }
    public Guid AdditionalInfoTypeId { get; private set; }
    public string AdditionalInfoTypeName { get; private set; }
    public string ValidationRegex { get; private set; }
    public ObligatorinessEnum Obligatoriness { get; private set; }

    private AdditionalInfoEntity()
    {
    }

    public static AdditionalInfoEntity Create(CreateAdditionalInfoArgs args) => new()
    {
        Id = args.Id,
        AdditionalInfoValue = args.AdditionalInfoValue,
        EntityType = args.EntityType,
        EntityTypeId = args.EntityTypeId,
        AdditionalInfoTypeId = args.AdditionalInfoTypeId,
        AdditionalInfoTypeName = args.AdditionalInfoTypeName,
        ValidationRegex = args.ValidationRegex,
        Obligatoriness = args.Obligatoriness
    };
}

public class AdditionalInfoManager(IRepository<AdditionalInfoEntity, Guid> repository) : MasterdataManager<AdditionalInfoEntity>(repository)
{
    /// <summary>
    /// Inserts one entity per await, in list order, and returns the same list wrapped in Ok; an
    /// empty list inserts nothing and still succeeds.
    /// </summary>
    public async Task<Result<List<AdditionalInfoEntity>>> CreateManyAsync(List<AdditionalInfoEntity> entities)
    {
        foreach (var entity in entities)
        {
            await Repository.InsertAsync(entity);
        }
        return Result.Ok(entities);
    }

    /// <summary>
    /// Filters on EntityTypeId only, not on EntityType; the query is deferred and runs only when
    /// the caller enumerates it.
    /// </summary>
    public async Task<Result<IQueryable<AdditionalInfoEntity>>> CreateFilteredQueryAsync(Guid entityId)
        => Result.Ok((await Repository.GetQueryableAsync()).Where(x => x.EntityTypeId == entityId));

    /// <summary>
    /// Passes the whole list to the repository in one call and reports Ok once it returns.
    /// </summary>
    public async Task<Result> DeleteManyAsync(List<AdditionalInfoEntity> entities)
    {
        await Repository.DeleteManyAsync(entities);
        return Result.Ok();
    }
}
