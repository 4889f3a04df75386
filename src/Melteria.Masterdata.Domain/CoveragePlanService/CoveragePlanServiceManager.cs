/*
 * Manages coverage-plan service rows: it queries them, computes prices, and runs single and bulk
 * inserts, updates and deletes through the repository. Changes are logged as
 * CoveragePlanServiceActionDoneEto on the local event bus. Single-row paths publish an event that
 * names the service, and bulk paths publish one event per distinct plan id through PublishAsync.
 * Changes driven by a price list go through GetSynchronizedAsync, so rows locked on themselves or
 * on their plan snapshot are left alone. The tenant and user on each event are read from the
 * injected current tenant and current user when the event is built.
 */
using System.Linq.Expressions;
using FluentResults;
using Melteria.Masterdata.Args.CoveragePlanService;
using Melteria.Masterdata.Enums;
using Melteria.Masterdata.LocalEventArgs.CoveragePlanService;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Local;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Users;

namespace Melteria.Masterdata.CoveragePlanService;

public class CoveragePlanServiceManager(IRepository<CoveragePlanServiceEntity, Guid> repository, ILocalEventBus localEventBus,
    ICurrentTenant currentTenant, ICurrentUser currentUser) : EntityManager<CoveragePlanServiceEntity, UpdateCoveragePlanServiceArgs>(repository)
{
    /// <summary>
    /// Distinct, so a plan that prices the service in several rows appears once. No match gives an
    /// empty list, still wrapped as Ok.
    /// </summary>
    public async Task<Result<List<Guid>>> GetCoveragePlanIdsByServiceIdAsync(Guid serviceId)
        => Result.Ok(await (await Repository.GetQueryableAsync()).Where(x => x.Service.Id == serviceId).Select(x => x.CoveragePlan.Id).Distinct().ToListAsync());

    /// <summary>
    /// The plan id always filters. Each other filter applies only when given: a non-empty service
    /// id list, a non-blank name or code (substring matches) and a non-null lock value. The query
    /// is returned without being run.
    /// </summary>
    public async Task<Result<IQueryable<CoveragePlanServiceEntity>>> CreateFilteredQuery(Guid coveragePlanId, List<Guid> serviceIds, string name,
        bool? lockSynchronization, string code)
        => Result.Ok((await Repository.GetQueryableAsync())
            .Where(s => s.CoveragePlan.Id == coveragePlanId)
            .WhereIf(serviceIds is { Count: > 0 }, s => serviceIds.Contains(s.Service.Id))
            .WhereIf(!string.IsNullOrWhiteSpace(name), s => s.Service.Name.Contains(name))
            .WhereIf(lockSynchronization.HasValue, s => s.LockSynchronization == lockSynchronization)
            .WhereIf(!string.IsNullOrWhiteSpace(code), s => s.Service.Code.Contains(code)));

    /// <summary>
    /// The base price is fixedPrice when it is positive; otherwise servicePrice is moved up or down
    /// by percentage percent. Coverage takes coveragePercentage of that price, and the patient pays
    /// the rest. Example: 200 with 10, an increase and 80 coverage gives price 220, coverage 176,
    /// patient 44 and patient percentage 20, and the deposit passes through unchanged. The tuple
    /// order differs from the parameter order, so callers deconstruct it by position.
    /// </summary>
    public (decimal patientPrice, decimal coveragePrice, decimal servicePrice, decimal deposit, decimal patientPercentage) CalculateServicePrices(
        decimal servicePrice, decimal deposit, decimal percentage, decimal coveragePercentage, bool isIncrease, decimal fixedPrice = 0)
    {
        var price = fixedPrice > 0 ? fixedPrice : servicePrice + (isIncrease ? 1 : -1) * servicePrice * percentage / 100;
        var coveragePrice = price * coveragePercentage / 100;
        return (price - coveragePrice, coveragePrice, price, deposit, 100 - coveragePercentage);
    }

    /// <summary>
    /// The event is published after the base save and names the service.
    /// </summary>
    public override async Task<Result<CoveragePlanServiceEntity>> CreateAsync(CoveragePlanServiceEntity entity)
    {
        var result = await base.CreateAsync(entity);
        await localEventBus.PublishAsync(ActionDone(entity, CoveragePlanLogActionEnum.AddService));
        return result;
    }

    public async Task<Result> CreateManyAsync(List<CoveragePlanServiceEntity> entities, Guid coveragePlanId)
        => await BulkInsertAsync(entities, [coveragePlanId]);

    /// <summary>
    /// The diff must be taken before base.UpdateAsync, which applies args to the entity. Each args
    /// property is read from the entity by the same name, and only differing values are logged.
    /// Example: changing only Deposit from 5 to 10 logs ChangedValue "Deposit", OldValue "5" and
    /// UpdatedValue "10". An update with no differences still publishes, with empty strings.
    /// </summary>
    public override async Task<Result<CoveragePlanServiceEntity>> UpdateAsync(CoveragePlanServiceEntity entity, UpdateCoveragePlanServiceArgs args)
    {
        var changed = typeof(UpdateCoveragePlanServiceArgs).GetProperties()
            .Select(p => (p.Name, Old: typeof(CoveragePlanServiceEntity).GetProperty(p.Name)!.GetValue(entity), New: p.GetValue(args)))
            .Where(p => !Equals(p.Old, p.New)).ToList();
        var result = await base.UpdateAsync(entity, args);
        await localEventBus.PublishAsync(ActionDone(entity, CoveragePlanLogActionEnum.UpdateService) with
        {
            ChangedValue = changed.Select(p => p.Name).JoinAsString(", "),
            OldValue = changed.Select(p => p.Old).JoinAsString(", "),
            UpdatedValue = changed.Select(p => p.New).JoinAsString(", "),
        });
        return result;
    }

    /// <summary>
    /// The plan id in the filter keeps ids that belong to another plan from being deleted. Ids that
    /// are not found are ignored.
    /// </summary>
    public async Task<Result> DeleteManyAsync(Guid coveragePlanId, List<Guid> ids)
        => await DeleteServicesAsync(await Repository.GetListAsync(s => s.CoveragePlan.Id == coveragePlanId && ids.Contains(s.Id)));

    /// <summary>
    /// enableSync true stores LockSynchronization false, and the reverse. The event is built before
    /// the setter, so OldValue holds the previous flag. Each row is saved and logged on its own,
    /// and the ids are not limited to one plan.
    /// </summary>
    public async Task<Result> UpdateCoveragePlanSyncAsync(List<Guid> ids, bool enableSync)
    {
        foreach (var entity in await Repository.GetListAsync(s => ids.Contains(s.Id)))
        {
            var done = ActionDone(entity, CoveragePlanLogActionEnum.UpdateService) with
            {
                ChangedValue = nameof(CoveragePlanServiceEntity.LockSynchronization),
                OldValue = entity.LockSynchronization.ToString(),
                UpdatedValue = (!enableSync).ToString(),
            };
            entity.SetLockSynchronization(!enableSync);
            await Repository.UpdateAsync(entity);
            await localEventBus.PublishAsync(done);
        }
        return Result.Ok();
    }

    /// <summary>
    /// Delete mode replaces the plan's unlocked rows with the incoming list. Incoming rows whose
    /// service is locked are dropped, so a locked row is not duplicated. This publishes
    /// DeleteServices and then AddServices. Any other action hands the list to UpsertAllAsync and
    /// logs UpdateServices for the plan.
    /// </summary>
    public async Task<Result> UpdateManyCoveragePlanServicesAsync(Guid coveragePlanId, List<CoveragePlanServiceEntity> entities, CoveragePlanServiceAction action)
    {
        if (action == CoveragePlanServiceAction.Delete)
        {
            var current = await Repository.GetListAsync(s => s.CoveragePlan.Id == coveragePlanId);
            var locked = current.Where(s => s.LockSynchronization).Select(s => s.Service.Id).ToHashSet();
            await BulkDeleteAsync(current.Where(s => !s.LockSynchronization).ToList(), [coveragePlanId]);
            return await BulkInsertAsync(entities.Where(s => !locked.Contains(s.Service.Id)).ToList(), [coveragePlanId]);
        }
        await UpsertAllAsync(entities);
        return await PublishAsync([coveragePlanId], CoveragePlanLogActionEnum.UpdateServices);
    }

    /// <summary>
    /// Rows are inserted one at a time with no per-row event. Afterwards, one AddServices event
    /// goes out per distinct plan id.
    /// </summary>
    public async Task<Result> BulkInsertAsync(List<CoveragePlanServiceEntity> entities, List<Guid> coveragePlanIds)
    {
        foreach (var entity in entities)
        {
            await Repository.InsertAsync(entity);
        }
        return await PublishAsync(coveragePlanIds, CoveragePlanLogActionEnum.AddServices);
    }

    public async Task<Result> BulkUpdateAsync(List<CoveragePlanServiceEntity> entities, List<Guid> coveragePlanIds)
    {
        foreach (var entity in entities)
        {
            await Repository.UpdateAsync(entity);
        }
        return await PublishAsync(coveragePlanIds, CoveragePlanLogActionEnum.UpdateServices);
    }

    public async Task<Result> BulkDeleteAsync(List<CoveragePlanServiceEntity> entities, List<Guid> coveragePlanIds)
    {
        await Repository.DeleteManyAsync(entities);
        return await PublishAsync(coveragePlanIds, CoveragePlanLogActionEnum.DeleteServices);
    }

    /// <summary>
    /// Unlike the other deletes, this publishes no event.
    /// </summary>
    public async Task<Result> DeleteCoveragePlanServicesAsync(List<Guid> coveragePlanIds)
    {
        await Repository.DeleteManyAsync(await Repository.GetListAsync(s => coveragePlanIds.Contains(s.CoveragePlan.Id)));
        return Result.Ok();
    }

    public Task<Result> UpdateCoveragePlanValueObjectAsync(CreateUpdateCoveragePlanValueObjectArgs args)
        => UpdateAllAsync(s => s.CoveragePlan.Id == args.Id, s => s.SetCoveragePlan(args));

    public Task<Result> UpdateCoveragePlanPriceListsAsync(Guid mainPriceListId, string code, string name)
        => UpdateAllAsync(s => s.MainPriceList.Id == mainPriceListId, s => s.MainPriceList.Rename(code, name));

    /// <summary>
    /// A raise of 10 gives a factor of 1.1, so 200 becomes 220.
    /// </summary>
    public Task<Result> RaiseMainPriceListServicesPriceAsync(Guid mainPriceListId, decimal raisePercentage)
        => RepriceAsync(mainPriceListId, 1 + raisePercentage / 100);

    /// <summary>
    /// A discount of 25 gives a factor of 0.75, so 200 becomes 150.
    /// </summary>
    public Task<Result> DiscountMainPriceListServicesPriceAsync(Guid mainPriceListId, decimal discountPercentage)
        => RepriceAsync(mainPriceListId, 1 - discountPercentage / 100);

    /// <summary>
    /// The factor is applied to the stored price, and percentage 0 is passed, so
    /// CalculateServicePrices only splits the new price again using the row's own
    /// InsuranceCoveragePercentage. Plan ids repeat when a plan has several rows; PublishAsync
    /// collapses them. With no matching row, nothing is saved and no event is sent.
    /// </summary>
    private async Task<Result> RepriceAsync(Guid mainPriceListId, decimal factor)
    {
        var entities = await GetSynchronizedAsync(s => s.MainPriceList.Id == mainPriceListId);
        foreach (var entity in entities)
        {
            SetPrices(entity, CalculateServicePrices(entity.ServicePrice * factor, entity.Deposit, 0, entity.InsuranceCoveragePercentage, true));
        }
        return await BulkUpdateAsync(entities, entities.Select(s => s.CoveragePlan.Id).ToList());
    }

    /// <summary>
    /// The new price uses the price list's percentage, direction and coverage percentage rather
    /// than the row's own coverage. OldValue is captured before SetPrices and UpdatedValue after
    /// it. Example: a base of 100 with a 20 percent increase logs a new ServicePrice of 120.
    /// </summary>
    public async Task<Result> UpdateCoveragePlanPriceListServiceAsync(Guid mainPriceListId, Guid serviceId, decimal servicePrice, decimal deposit)
    {
        foreach (var entity in await GetSynchronizedAsync(s => s.MainPriceList.Id == mainPriceListId && s.Service.Id == serviceId))
        {
            var done = ActionDone(entity, CoveragePlanLogActionEnum.UpdateService) with
            {
                ChangedValue = nameof(CoveragePlanServiceEntity.ServicePrice),
                OldValue = entity.ServicePrice.ToString(),
            };
            var priceList = entity.MainPriceList;
            SetPrices(entity, CalculateServicePrices(servicePrice, deposit, priceList.Percentage, priceList.CoveragePercentage, priceList.IsIncrease));
            await Repository.UpdateAsync(entity);
            await localEventBus.PublishAsync(done with { UpdatedValue = entity.ServicePrice.ToString() });
        }
        return Result.Ok();
    }

    public async Task<Result> DeleteCoveragePlanPriceListServiceAsync(Guid mainPriceListId, Guid serviceId)
        => await DeleteServicesAsync(await GetSynchronizedAsync(s => s.MainPriceList.Id == mainPriceListId && s.Service.Id == serviceId));

    /// <summary>
    /// Skips any plan and service pair already stored, so repeated calls add nothing twice. The
    /// computed prices are written back into args before Create, which copies them through Update.
    /// MainPriceList must be set, because its percentage and direction are read. Each created row
    /// publishes its own AddService event through CreateAsync.
    /// </summary>
    public async Task<Result> AddPriceListServiceAsync(List<CreateCoveragePlanServiceArgs> servicesArgs)
    {
        foreach (var args in servicesArgs)
        {
            if (await Repository.AnyAsync(s => s.CoveragePlan.Id == args.CoveragePlan.Id && s.Service.Id == args.Service.ServiceId))
            {
                continue;
            }
            (args.PatientPrice, args.InsuranceCoveragePrice, args.ServicePrice, args.Deposit, args.PatientPercentage) = CalculateServicePrices(
                args.ServicePrice, args.Deposit, args.MainPriceList.Percentage, args.InsuranceCoveragePercentage, args.MainPriceList.IsIncrease);
            await CreateAsync(CoveragePlanServiceEntity.Create(args));
        }
        return Result.Ok();
    }

    /// <summary>
    /// regrouped is gathered before SetService overwrites ServiceGroupId; after that, no row would
    /// differ. Every matching row gets the new snapshot, locked or not. Only unlocked rows with a
    /// price list whose group changed are reported, and no event is sent when there are none.
    /// </summary>
    public async Task<Result> CoveragePlanServicesUpdateDataAsync(CreateUpdateCoveragePlanServiceValueObjectArgs args)
    {
        var entities = await Repository.GetListAsync(s => s.Service.Id == args.ServiceId);
        var regrouped = entities.Where(s => s.Service.ServiceGroupId != args.ServiceGroupId && !s.LockSynchronization && s.MainPriceList != null)
            .Select(s => s.Id).ToList();
        foreach (var entity in entities)
        {
            entity.SetService(args);
            await Repository.UpdateAsync(entity);
        }
        if (regrouped.Count > 0)
        {
            await localEventBus.PublishAsync(new CoveragePlanServiceGroupUpdatedEto(currentTenant.Id, regrouped));
        }
        return Result.Ok();
    }

    /// <summary>
    /// Adds the lock checks to any predicate, so both the row flag and the plan snapshot flag must
    /// be false.
    /// </summary>
    private async Task<List<CoveragePlanServiceEntity>> GetSynchronizedAsync(Expression<Func<CoveragePlanServiceEntity, bool>> predicate)
        => await (await Repository.GetQueryableAsync()).Where(predicate).Where(s => !s.LockSynchronization && !s.CoveragePlan.LockSynchronization).ToListAsync();

    /// <summary>
    /// Maps the tuple from CalculateServicePrices onto the entity by element name.
    /// </summary>
    private static void SetPrices(CoveragePlanServiceEntity entity,
        (decimal patientPrice, decimal coveragePrice, decimal servicePrice, decimal deposit, decimal patientPercentage) prices)
    {
        entity.SetPatientPrice(prices.patientPrice);
        entity.SetInsuranceCoveragePrice(prices.coveragePrice);
        entity.SetServicePrice(prices.servicePrice);
        entity.SetDeposit(prices.deposit);
        entity.SetPatientPercentage(prices.patientPercentage);
    }

    /// <summary>
    /// Deletes first, then publishes one DeleteService event per row, built from the entities still
    /// held in memory.
    /// </summary>
    private async Task<Result> DeleteServicesAsync(List<CoveragePlanServiceEntity> entities)
    {
        await Repository.DeleteManyAsync(entities);
        foreach (var entity in entities)
        {
            await localEventBus.PublishAsync(ActionDone(entity, CoveragePlanLogActionEnum.DeleteService));
        }
        return Result.Ok();
    }

    /// <summary>
    /// Distinct gives one event per plan even when ids repeat; an empty list publishes nothing.
    /// </summary>
    private async Task<Result> PublishAsync(List<Guid> coveragePlanIds, CoveragePlanLogActionEnum action)
    {
        foreach (var coveragePlanId in coveragePlanIds.Distinct())
        {
            await localEventBus.PublishAsync(ActionDone(coveragePlanId, action));
        }
        return Result.Ok();
    }

    /// <summary>
    /// Plan-level event; the service fields stay null.
    /// </summary>
    private CoveragePlanServiceActionDoneEto ActionDone(Guid coveragePlanId, CoveragePlanLogActionEnum action) => new()
    {
        TenantId = currentTenant.Id,
        CoveragePlanId = coveragePlanId,
        CreatorId = currentUser.Id,
        CreatorName = currentUser.UserName,
        Action = action,
    };

    /// <summary>
    /// Adds the row's service snapshot fields to the plan-level event.
    /// </summary>
    private CoveragePlanServiceActionDoneEto ActionDone(CoveragePlanServiceEntity entity, CoveragePlanLogActionEnum action)
        => ActionDone(entity.CoveragePlan.Id, action) with
        {
            ServiceId = entity.Service.Id,
            ServiceCode = entity.Service.Code,
            ServiceHISCode = entity.Service.HISCode,
            ServiceName = entity.Service.Name,
        };
}
