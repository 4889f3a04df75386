/*
 * Stores a provider tied to another tenant's id, with Arabic and English names and an active flag.
 * Create sets the id and then copies the rest through Update, which the shared EntityManager also
 * calls on edits. The manager adds a filtered query in which each criterion applies only when it
 * is supplied.
 */
using FluentResults;
using Melteria.Masterdata.Args.CrossTenentProvider;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Melteria.Masterdata.CrossTenentProvider;

public class CrossTenentProviderEntity : AggregateRoot<Guid>, IUpdatable<UpdateCrossTenentProviderArgs>
{
    public Guid CrossTenantId { get; private set; }
    public string NameArabic { get; private set; }
    public string NameEnglish { get; private set; }
    public bool IsActive { get; private set; }

    private CrossTenentProviderEntity()
    {
    }

    public static CrossTenentProviderEntity Create(CreateCrossTenentProviderArgs args)
    {
        var provider = new CrossTenentProviderEntity { Id = args.Id };
        provider.Update(args);
        return provider;
    }

    /// <summary>
    /// Overwrites every field, so callers send full values rather than only the changes.
    /// </summary>
    public void Update(UpdateCrossTenentProviderArgs args)
    {
        CrossTenantId = args.CrossTenantId;
        NameArabic = args.NameArabic;
        NameEnglish = args.NameEnglish;
        IsActive = args.IsActive;
    }
}

public class CrossTenentProviderManager(IRepository<CrossTenentProviderEntity, Guid> repository) : EntityManager<CrossTenentProviderEntity, UpdateCrossTenentProviderArgs>(repository)
{
    /// <summary>
    /// Name filters are substring matches, and a null IsActive keeps both active and inactive rows.
    /// The query is returned without being run.
    /// </summary>
    public async Task<Result<IQueryable<CrossTenentProviderEntity>>> CreateFilteredQuery(CrossTenentProviderCreateFilteredQueryArgs args)
    {
        var query = (await Repository.GetQueryableAsync())
            .WhereIf(args.CrossTenentIds is { Count: > 0 }, p => args.CrossTenentIds.Contains(p.CrossTenantId))
            .WhereIf(!string.IsNullOrWhiteSpace(args.NameArabic), p => p.NameArabic.Contains(args.NameArabic))
            .WhereIf(!string.IsNullOrWhiteSpace(args.NameEnglish), p => p.NameEnglish.Contains(args.NameEnglish))
            .WhereIf(args.IsActive.HasValue, p => p.IsActive == args.IsActive);
        return Result.Ok(query);
    }
}
