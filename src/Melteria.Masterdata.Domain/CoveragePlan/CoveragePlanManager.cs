/*
 * Manages coverage plans and keeps in-process listeners informed. Update, activation toggling,
 * single delete and bulk delete each finish by publishing a local message with the current tenant
 * id. The branch list, log and price approval methods only change the entity in memory and leave
 * saving to the caller. The bulk Update methods hand a filter and a change to the inherited
 * UpdateAllAsync, so currency, branch, price list and provider names copied into plans can be
 * refreshed by id.
 */
using FluentResults;
using Melteria.Masterdata.Args.CoveragePlan;
using Melteria.Masterdata.LocalEventArgs.CoveragePlan;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Local;
using Volo.Abp.MultiTenancy;

namespace Melteria.Masterdata.CoveragePlan;

public class CoveragePlanManager(IRepository<CoveragePlanEntity, Guid> repository, ILocalEventBus localEventBus, ICurrentTenant currentTenant)
    : EntityManager<CoveragePlanEntity, UpdateCoveragePlanArgs>(repository)
{
    /// <summary>
    /// Each filter applies only when its argument is set; a null ProviderId, a blank Name, null or
    /// empty Ids and a null CurrencyId add nothing.
    /// </summary>
    public async Task<Result<IQueryable<CoveragePlanEntity>>> CreateFilteredQuery(CoveragePlanCreateFilteredQueryArgs args)
        => Result.Ok((await Repository.GetQueryableAsync())
            .WhereIf(args.ProviderId.HasValue, p => p.InsuranceProvider.InsuranceProviderId == args.ProviderId)
            .WhereIf(!string.IsNullOrWhiteSpace(args.Name), p => p.Name.Contains(args.Name))
            .WhereIf(args.Ids is { Count: > 0 }, p => args.Ids.Contains(p.Id))
            .WhereIf(args.CurrencyId.HasValue, p => p.Currency.CurrencyId == args.CurrencyId));

    /// <summary>
    /// Reads without change tracking and flattens the plan's Logs into one query; an unknown id
    /// yields an empty result, not an error.
    /// </summary>
    public async Task<Result<IQueryable<CoveragePlanLogValueObject>>> GetCoveragePlanLogListByCoveragePlanIdAsync(Guid coveragePlanId)
        => Result.Ok((await Repository.GetQueryableAsync()).AsNoTracking().Where(p => p.Id == coveragePlanId).SelectMany(p => p.Logs));

    public override async Task<Result<CoveragePlanEntity>> UpdateAsync(CoveragePlanEntity entity, UpdateCoveragePlanArgs args)
    {
        var result = await base.UpdateAsync(entity, args);
        await localEventBus.PublishAsync(new CoveragePlanUpdatedEto(currentTenant.Id, entity.Id));
        return result;
    }

    /// <summary>
    /// GetAsync makes an unknown id fail before anything changes, and the entity is saved before
    /// the message is published.
    /// </summary>
    public async Task<Result<CoveragePlanEntity>> ToggleCoveragePlanActivationAsync(Guid id, bool isActive)
    {
        var entity = await Repository.GetAsync(id);
        entity.SetActive(isActive);
        await Repository.UpdateAsync(entity);
        await localEventBus.PublishAsync(new CoveragePlanUpdatedEto(currentTenant.Id, entity.Id));
        return Result.Ok(entity);
    }

    /// <summary>
    /// The lookup first makes a missing id fail with the repository's not-found error, before the
    /// base delete runs or any message is sent.
    /// </summary>
    public override async Task<Result> DeleteAsync(Guid id)
    {
        await Repository.GetAsync(id);
        var result = await base.DeleteAsync(id);
        await localEventBus.PublishAsync(new CoveragePlanDeletedEto(currentTenant.Id, id));
        return result;
    }

    /// <summary>
    /// Loads the matching plans and deletes them together; the message carries the ids as passed,
    /// including any that matched no plan, and an empty list deletes nothing but still publishes.
    /// </summary>
    public async Task<Result> DeleteManyAsync(List<Guid> ids)
    {
        await Repository.DeleteManyAsync(await Repository.GetListAsync(p => ids.Contains(p.Id)));
        await localEventBus.PublishAsync(new CoveragePlanManyDeletedEto(currentTenant.Id, ids));
        return Result.Ok();
    }

    public Result SetPriceApprovalTemplate(CoveragePlanEntity entity, Guid? fileId, string fileName)
    {
        entity.SetPriceApprovalTemplate(fileId, fileName);
        return Result.Ok();
    }

    public Result<CoveragePlanEntity> AddCoveragePlanBranchesList(CoveragePlanEntity entity, List<CoveragePlanBranchValueObject> branches)
    {
        entity.SetAllowedBranches(branches);
        return Result.Ok(entity);
    }

    /// <summary>
    /// Appends straight to the entity's Logs; nothing is saved here.
    /// </summary>
    public Result AddCoveragePlanLog(CoveragePlanEntity entity, CoveragePlanLogValueObject log)
    {
        entity.Logs.Add(log);
        return Result.Ok();
    }

    public Task<Result> UpdateCoveragePlanCurrencyAsync(Guid currencyId, string code, string name)
        => UpdateAllAsync(p => p.Currency.CurrencyId == currencyId, p => p.SetCurrency(code, name));

    public Task<Result> UpdateCoveragePlanBranchValueObject(Guid branchId, string code, string name, bool active)
        => UpdateAllAsync(p => p.AllowedBranches.Any(b => b.BranchId == branchId), p => p.UpdateBranch(branchId, code, name, active));

    /// <summary>
    /// A plan matches when any of its three price list links points at the given id, so a plan
    /// whose only matching link is the complementary one is still passed to RenamePriceList.
    /// </summary>
    public Task<Result> UpdateCoveragePlanPriceListsAsync(Guid mainPriceListId, string code, string name)
        => UpdateAllAsync(p => p.ParentCoveragePlan.PriceListId == mainPriceListId || p.ComplementaryCoveragePlan.PriceListId == mainPriceListId
            || p.LastComplementaryCoveragePlan.PriceListId == mainPriceListId, p => p.RenamePriceList(mainPriceListId, code, name));

    public Task<Result> UpdateCoveragePlanInsuranceProviderAsync(Guid providerId, string code, string name)
        => UpdateAllAsync(p => p.InsuranceProvider.InsuranceProviderId == providerId, p => p.SetInsuranceProvider(code, name));

    /// <summary>
    /// Only plans of that provider that inherit the provider's required documents are touched;
    /// plans with InheritProviderRequiredDocument false keep their own.
    /// </summary>
    public Task<Result> UpdateCoveragePlanDocumentsAsync(Guid providerId, CoveragePlanDocumentsArgs args)
        => UpdateAllAsync(p => p.InsuranceProvider.InsuranceProviderId == providerId && p.InheritProviderRequiredDocument, p => p.SetProviderDocuments(providerId, args));
}
