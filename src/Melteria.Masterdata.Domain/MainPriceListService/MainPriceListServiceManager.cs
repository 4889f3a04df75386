/*
 * Manages price-list service entries and publishes local events for most changes. A mutating
 * method saves first, then publishes a specific event plus a MainPriceListServiceActionDoneEto
 * that ActionDone builds from the tenant, user, action and any prices involved. The manager also
 * offers the filtered query and the bulk refreshes that keep the embedded price-list and service
 * copies in step when their sources change.
 */
using FluentResults;
using Melteria.Masterdata.Args.MainPriceListService;
using Melteria.Masterdata.Enums;
using Melteria.Masterdata.LocalEventArgs.MainPriceListService;
using Melteria.Masterdata.MainPriceList;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Local;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Users;

namespace Melteria.Masterdata.MainPriceListService;

public class MainPriceListServiceManager(IRepository<MainPriceListServiceEntity, Guid> repository, ILocalEventBus localEventBus,
    ICurrentTenant currentTenant, ICurrentUser currentUser) : MasterdataManager<MainPriceListServiceEntity>(repository)
{
    /// <summary>
    /// The price-list id condition is always applied; each other condition is added only when its
    /// argument is given.
    /// </summary>
    public async Task<Result<IQueryable<MainPriceListServiceEntity>>> GetQueryableByMainPriceListIdAsync(MainPriceListServiceCreateFilteredQueryArgs args)
        => Result.Ok((await Repository.GetQueryableAsync())
            .Where(s => s.MainPriceList.Id == args.MainPriceListId)
            .WhereIf(args.ServiceId.HasValue, s => s.Service.Id == args.ServiceId)
            .WhereIf(!string.IsNullOrWhiteSpace(args.Code), s => s.Service.Code.Contains(args.Code))
            .WhereIf(!string.IsNullOrWhiteSpace(args.HISCode), s => s.Service.HISCode.Contains(args.HISCode))
            .WhereIf(!string.IsNullOrWhiteSpace(args.Name), s => s.Service.Name.Contains(args.Name))
            .WhereIf(args.ServiceType.HasValue, s => s.Service.ServiceType == args.ServiceType)
            .WhereIf(args.PriceFrom.HasValue, s => s.ServicePrice >= args.PriceFrom)
            .WhereIf(args.PriceTo.HasValue, s => s.ServicePrice <= args.PriceTo)
            .WhereIf(args.Taxable.HasValue, s => s.Service.Taxable == args.Taxable)
            .WhereIf(args.Discountable.HasValue, s => s.Service.Discountable == args.Discountable)
            .WhereIf(args.PreAuthorization.HasValue, s => s.Service.PreAuthorization == args.PreAuthorization)
            .WhereIf(args.Refundable.HasValue, s => s.Service.Refundable == args.Refundable));

    public override async Task<Result<MainPriceListServiceEntity>> CreateAsync(MainPriceListServiceEntity entity)
    {
        var result = await base.CreateAsync(entity);
        // Both events go out after the insert, and the action record carries the new price and
        // deposit with no old values.
        await localEventBus.PublishAsync(new MainPriceListServiceAddedLocalEto(currentTenant.Id, entity.MainPriceList.Id, entity.Service.Id, entity.ServicePrice));
        await localEventBus.PublishAsync(ActionDone(entity, MainPriceListLogActionEnum.AddMainPriceListService) with
        {
            ServiceUpdatedPrice = entity.ServicePrice,
            ServiceUpdatedDeposit = entity.Deposit,
        });
        return result;
    }

    public async Task<Result<List<MainPriceListServiceEntity>>> CreateManyAsync(List<MainPriceListServiceEntity> entities)
    {
        // Each entity goes through CreateAsync, so each one publishes its own pair of events; an
        // empty list returns Ok and publishes nothing.
        foreach (var entity in entities)
        {
            await CreateAsync(entity);
        }
        return Result.Ok(entities);
    }

    public async Task<Result<MainPriceListServiceEntity>> UpdateAsync(Guid id, decimal newPrice, decimal newDeposit, decimal newReferencePrice)
    {
        var entity = await Repository.GetAsync(id);
        // Built before the setters run so that the old price and deposit are captured; placed
        // after them, it would record the new values as the old ones.
        var done = ActionDone(entity, MainPriceListLogActionEnum.UpdateMainPriceListService) with
        {
            ServiceOldPrice = entity.ServicePrice,
            ServiceUpdatedPrice = newPrice,
            ServiceOldDeposit = entity.Deposit,
            ServiceUpdatedDeposit = newDeposit,
        };
        entity.UpdatePrice(newPrice);
        entity.SetDeposit(newDeposit);
        entity.SetReferencePrice(newReferencePrice);
        await Repository.UpdateAsync(entity);
        // Events go out only after the save, and the reference price is saved but appears in
        // neither event.
        await localEventBus.PublishAsync(new MainPriceListServiceUpdatedLocalEto(currentTenant.Id, entity.MainPriceList.Id, entity.Service.Id, newPrice, newDeposit));
        await localEventBus.PublishAsync(done);
        return Result.Ok(entity);
    }

    public async Task<Result> RaiseMainPriceListServicesPriceAsync(Guid mainPriceListId, decimal raisePercentage)
    {
        // The percentage becomes a multiplier: 10 gives 1 + 10/100 = 1.1, so a price of 199.99
        // becomes 219.989, since decimal multiplication keeps every place.
        var result = await UpdatePricesAsync(mainPriceListId, 1 + raisePercentage / 100);
        await localEventBus.PublishAsync(new MainPriceListRaiseAppliedLocalEto(currentTenant.Id, mainPriceListId, raisePercentage));
        await localEventBus.PublishAsync(ActionDone(mainPriceListId, MainPriceListLogActionEnum.RaiseMainPriceList) with { RaisePercentage = raisePercentage });
        return result;
    }

    public async Task<Result> DiscountMainPriceListServicesPriceAsync(Guid mainPriceListId, decimal discountPercentage)
    {
        // A 25 percent discount gives 1 - 25/100 = 0.75, turning 200 into 150; a discount of 100
        // gives a factor of 0 and zeroes every price.
        var result = await UpdatePricesAsync(mainPriceListId, 1 - discountPercentage / 100);
        await localEventBus.PublishAsync(new MainPriceListDiscountAppliedLocalEto(currentTenant.Id, mainPriceListId, discountPercentage));
        await localEventBus.PublishAsync(ActionDone(mainPriceListId, MainPriceListLogActionEnum.DiscountMainPriceList) with { DiscountPersentage = discountPercentage });
        return result;
    }

    /// <summary>
    /// Loads every entry of the list, multiplies its price by the factor and saves each one;
    /// deposits and reference prices stay as they were.
    /// </summary>
    private Task<Result> UpdatePricesAsync(Guid mainPriceListId, decimal factor)
        => UpdateAllAsync(s => s.MainPriceList.Id == mainPriceListId, s => s.UpdatePrice(s.ServicePrice * factor));

    public override async Task<Result> DeleteAsync(Guid id)
    {
        // Loaded before the deletion because the events need its price-list and service ids and
        // its last price and deposit.
        var entity = await Repository.GetAsync(id);
        var result = await base.DeleteAsync(id);
        await PublishRemovedAsync(entity);
        return result;
    }

    public async Task<Result> DeleteMainPriceListsServiceAsync(Guid serviceId)
    {
        // Removes the service from every price list that contains it, then publishes removal
        // events for each entry; no match means no events.
        var entities = await Repository.GetListAsync(s => s.Service.Id == serviceId);
        await Repository.DeleteManyAsync(entities);
        foreach (var entity in entities)
        {
            await PublishRemovedAsync(entity);
        }
        return Result.Ok();
    }

    private async Task PublishRemovedAsync(MainPriceListServiceEntity entity)
    {
        await localEventBus.PublishAsync(new MainPriceListServiceRemovedLocalEto(currentTenant.Id, entity.MainPriceList.Id, entity.Service.Id));
        await localEventBus.PublishAsync(ActionDone(entity, MainPriceListLogActionEnum.DeleteMainPriceListService) with
        {
            ServiceOldPrice = entity.ServicePrice,
            ServiceOldDeposit = entity.Deposit,
        });
    }

    public async Task<Result> UpdateManyMainPriceServicesAsync(Guid mainPriceListId, List<MainPriceListServiceEntity> entities)
    {
        // Inserts or updates each entity as given, and mainPriceListId is used only in the two
        // summary events that follow.
        await UpsertAllAsync(entities);
        await localEventBus.PublishAsync(new MainPriceListServicesUploadedLocalEto(currentTenant.Id, mainPriceListId));
        await localEventBus.PublishAsync(ActionDone(mainPriceListId, MainPriceListLogActionEnum.UploadMainPriceListServices));
        return Result.Ok();
    }

    /// <summary>
    /// Replaces the service snapshot on every entry for that service across all price lists, and
    /// publishes no events.
    /// </summary>
    public Task<Result> UpdateMainPriceListsServiceAsync(UpdateServiceValueObjectArgs args)
        => UpdateAllAsync(s => s.Service.Id == args.Id, s => s.SetService(args));

    /// <summary>
    /// Copies the list's current code, name and active flag into every entry of that list.
    /// </summary>
    public Task<Result> UpdateMainPriceListAsync(MainPriceListEntity mainPriceList)
        => UpdateAllAsync(s => s.MainPriceList.Id == mainPriceList.Id, s => s.SetMainPriceList(mainPriceList.Code, mainPriceList.Name, mainPriceList.ActiveStatus));

    /// <summary>
    /// Base action record for every action: tenant, list, action, and the current user's id and
    /// name.
    /// </summary>
    private MainPriceListServiceActionDoneEto ActionDone(Guid mainPriceListId, MainPriceListLogActionEnum action) => new()
    {
        TenantId = currentTenant.Id,
        MainPriceListId = mainPriceListId,
        Action = action,
        CreatorId = currentUser.Id,
        CreatorName = currentUser.UserName,
    };

    /// <summary>
    /// Adds the service's id, code and name to the base record; callers then add price fields with
    /// a further with expression.
    /// </summary>
    private MainPriceListServiceActionDoneEto ActionDone(MainPriceListServiceEntity entity, MainPriceListLogActionEnum action)
        => ActionDone(entity.MainPriceList.Id, action) with
        {
            ServiceId = entity.Service.Id,
            ServiceCode = entity.Service.Code,
            ServiceName = entity.Service.Name,
        };
}
