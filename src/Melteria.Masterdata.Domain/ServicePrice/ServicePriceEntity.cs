/*
 * Stores a price with its active flag, cross-tenant id and type, set only through Create and
 * Update. The manager builds filtered queries over it and inherits its other operations from
 * EntityManager.
 */
using FluentResults;
using Melteria.Masterdata.Args.ServicePrice;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Melteria.Masterdata.ServicePrice;

public class ServicePriceEntity : AggregateRoot<Guid>, IUpdatable<UpdateServicePriceArgs>
{
    public bool IsActive { get; private set; }
    public Guid CrossTenantId { get; private set; }
    public decimal Price { get; private set; }
    public string Type { get; private set; }

    private ServicePriceEntity()
    {
    }

    public static ServicePriceEntity Create(CreateServicePriceArgs args)
    {
        // Sets the key first, then reuses Update for the remaining fields.
        var servicePrice = new ServicePriceEntity { Id = args.Id };
        servicePrice.Update(args);
        return servicePrice;
    }

    /// <summary>
    /// Overwrites all four fields from args.
    /// </summary>
    public void Update(UpdateServicePriceArgs args)
    {
        IsActive = args.IsActive;
        CrossTenantId = args.CrossTenantId;
        Price = args.Price;
        Type = args.Type;
    }
}

public class ServicePriceManager(IRepository<ServicePriceEntity, Guid> repository) : EntityManager<ServicePriceEntity, UpdateServicePriceArgs>(repository)
{
    /// <summary>
    /// Price and CrossTenantId match exactly and Type is a substring match; each criterion is
    /// skipped when null or blank. For example, Price 250 keeps only prices equal to 250.
    /// </summary>
    public async Task<Result<IQueryable<ServicePriceEntity>>> CreateFilteredQuery(ServicePriceCreateFilteredQueryArgs args)
    {
        var query = (await Repository.GetQueryableAsync())
            .WhereIf(args.IsActive.HasValue, s => s.IsActive == args.IsActive)
            .WhereIf(args.CrossTenantId.HasValue, s => s.CrossTenantId == args.CrossTenantId)
            .WhereIf(args.Price.HasValue, s => s.Price == args.Price)
            .WhereIf(!string.IsNullOrWhiteSpace(args.Type), s => s.Type.Contains(args.Type));
        return Result.Ok(query);
    }
}
