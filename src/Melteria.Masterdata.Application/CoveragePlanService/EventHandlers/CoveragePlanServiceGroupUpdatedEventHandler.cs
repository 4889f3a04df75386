/*
 * Recalculates the stored prices of coverage plan services after an event names a set of them. The
 * handler loads the named services, then their coverage plans and the matching main price list
 * service rows, each in one batch query. For each service it finds the plan's price list settings
 * by price list id and lets a matching service group entry override them. It then computes the
 * prices and writes them onto the entity. All loaded services are saved in one bulk update, and a
 * failed query logs and returns before anything is written.
 */
using Melteria.Masterdata.CoveragePlan;
using Melteria.Masterdata.LocalEventArgs.CoveragePlanService;
using Melteria.Masterdata.MainPriceListService;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using Volo.Abp.Domain.Entities.Events.Distributed;
using Volo.Abp.Uow;

namespace Melteria.Masterdata.CoveragePlanService.EventHandlers;

public class CoveragePlanServiceGroupUpdatedEventHandler : LocalEventHandlerBase<CoveragePlanServiceGroupUpdatedEventHandler, CoveragePlanServiceGroupUpdatedEto>
{
    /// <summary>
    /// Each manager is resolved through the lazy service provider when the property is read, not
    /// passed in through a constructor.
    /// </summary>
    private CoveragePlan.CoveragePlanManager _coveragePlanManager =>
        LazyServiceProvider.LazyGetRequiredService<CoveragePlan.CoveragePlanManager>();

    private CoveragePlanServiceManager _coveragePlanServiceManager => LazyServiceProvider.LazyGetRequiredService<CoveragePlanServiceManager>();

    private MainPriceListServiceManager _mainPriceListServiceManager => LazyServiceProvider.LazyGetRequiredService<MainPriceListServiceManager>();

    /// <summary>
    /// Runs the handler inside an ABP unit of work, so the entity changes below are made within
    /// that unit.
    /// </summary>
    [UnitOfWork]
    public override async Task ProcessEventAsync(CoveragePlanServiceGroupUpdatedEto eventData, string tenantName)
    {
        FluentResults.Result<IQueryable<CoveragePlanServiceEntity>> coveragePlanServicesResult = await
                                                                       _coveragePlanServiceManager.GetQueryableAsync();

        if (coveragePlanServicesResult.IsFailed)
        {
            Logger.LogCritical("Error while getting coverage plan service query: {serviceId}", coveragePlanServicesResult.Errors);

            return;
        }

        // Services locked for synchronization or without a main price list are left out and keep
        // their prices. The null check also guards the MainPriceList.Id reads further down, and
        // event ids that match no row are simply dropped.
        List<CoveragePlanServiceEntity> coveragePlanServices = await coveragePlanServicesResult.Value
                                                                                              .Where(s => eventData.CoveragePlanServiceIds.Contains(s.Id) && !s.LockSynchronization &&
                                                                                                             s.MainPriceList != null)
                                                                                              .ToListAsync();

        // These lists can hold repeated ids when services share a plan, price list or service. In
        // the Contains filters below, repeats have no effect.
        var coveragePlanIds = coveragePlanServices.Select(s => s.CoveragePlan.Id).ToList();
        var priceListIds    = coveragePlanServices.Select(s => s.MainPriceList.Id).ToList();
        var serviceIds      = coveragePlanServices.Select(s => s.Service.Id).ToList();

        FluentResults.Result<IQueryable<CoveragePlan.CoveragePlanEntity>> coveragePlanResult = await _coveragePlanManager.GetQueryableAsync();

        if (coveragePlanResult.IsFailed)
        {
            Logger.LogCritical("Error while getting coverage plan query: {serviceId}", coveragePlanResult.Errors);

            return;
        }

        List<CoveragePlan.CoveragePlanEntity> coveragePlans = await coveragePlanResult.Value
                                                                                      .Where(c => coveragePlanIds.Contains(c.Id))
                                                                                      .ToListAsync();

        FluentResults.Result<IQueryable<MainPriceListServiceEntity>> mainPriceListServicesResult =
            await _mainPriceListServiceManager.GetQueryableAsync();

        if (mainPriceListServicesResult.IsFailed)
        {
            Logger.LogCritical("Error while getting main price list service query: {serviceId}", mainPriceListServicesResult.Errors);

            return;
        }

        // Price list and service ids are matched separately, so this can return rows for pairs no
        // service uses. The loop picks the exact pair for each service.
        List<MainPriceListServiceEntity> mainPriceListServices = await mainPriceListServicesResult.Value
                                                                                                  .Where(s => priceListIds.Contains(s.MainPriceList.Id) &&
                                                                                                                 serviceIds.Contains(s.Service.Id))
                                                                                                  .ToListAsync();

        foreach (CoveragePlanServiceEntity coveragePlanService in coveragePlanServices)
        {
            // Uses the coverage plan loaded above for this service's plan id to find the price
            // list settings that apply to the service's main price list.
            CoveragePlanPriceListValueObject? priceList = GetPriceList(coveragePlans.First(c => c.Id == coveragePlanService.CoveragePlan.Id), coveragePlanService.MainPriceList.Id);

            // A service whose price list fits none of the plan's three slots keeps its old prices,
            // but it is still passed to the bulk update.
            if (priceList == null)
            {
                continue;
            }

            // Supplies the base service price and deposit for this exact price list and service
            // pair.
            MainPriceListServiceEntity mainPriceListService = mainPriceListServices.First(s => s.MainPriceList.Id == coveragePlanService.MainPriceList.Id &&
                                                                                               s.Service.Id == coveragePlanService.Service.Id);

            // Values from the price list level are the defaults. The fixed price stays 0 unless a
            // service group entry provides one.
            decimal coveragePercentage = priceList.CoveragePercentage;
            decimal percentage         = priceList.Percentage;
            var isIncrease             = priceList.IsIncrease;
            decimal fixedPrice         = 0;

            // If the service's group has its own entry, all four values come from it. For example,
            // a price list coverage of 80 with a group entry of 50 gives 50. With several entries
            // for one group, the first one wins.
            if (priceList.ServiceGroups.Any(s => s.ServiceGroupId == coveragePlanService.Service.ServiceGroupId))
            {
                CoveragePlanPriceListServiceGroupValueObject serviceGroup = priceList.ServiceGroups.First(s => s.ServiceGroupId ==
                                                                                                               coveragePlanService.Service.ServiceGroupId);

                coveragePercentage = serviceGroup.CoveragePercentage;
                percentage         = serviceGroup.Percentage;
                isIncrease         = serviceGroup.IsIncrease;
                fixedPrice         = serviceGroup.FixedPrice;
            }

            // The resolved percentages are also recorded on the service's main price list object.
            coveragePlanService.MainPriceList.SetCoveragePercentage(coveragePercentage);
            coveragePlanService.MainPriceList.SetPercentage(percentage);

            (decimal patientPrice, decimal insuranceCoveragePrice, decimal servicePrice, decimal servicePriceDeposit, decimal patientPercentage) =
                _coveragePlanServiceManager.CalculateServicePrices(
                                                                   mainPriceListService.ServicePrice,
                                                                   mainPriceListService.Deposit,
                                                                   percentage,
                                                                   coveragePercentage,
                                                                   isIncrease,
                                                                   fixedPrice);

            // The insurance coverage percentage is stored as resolved above, while the other
            // values come from the calculation.
            coveragePlanService.SetPatientPrice(patientPrice);
            coveragePlanService.SetInsuranceCoveragePrice(insuranceCoveragePrice);
            coveragePlanService.SetPatientPercentage(patientPercentage);
            coveragePlanService.SetServicePrice(servicePrice);
            coveragePlanService.SetInsuranceCoveragePercentage(coveragePercentage);
            coveragePlanService.SetDeposit(servicePriceDeposit);
        }

        // Saves every service in the list, including skipped ones, together with the plan ids
        // collected before the loop.
        FluentResults.Result result = await _coveragePlanServiceManager.BulkUpdateAsync(coveragePlanServices, coveragePlanIds);

        if (result.IsSuccess)
        {
            // Only the handler's name is logged, not the ids or the count of updated services.
            Logger.LogInformation("Coverage Plan Services Updated {service}", nameof(CoveragePlanServiceGroupUpdatedEventHandler));
        }
        else
        {
            Logger.LogCritical("Error while updating the coverage plan services: {errors}", result.Errors);
        }
    }

    /// <summary>
    /// Checks the parent, complementary and last complementary slots in that order, and the first
    /// slot whose price list id matches is returned. A missing slot gives a null id, which never
    /// equals the Guid, so that slot is passed over.
    /// </summary>
    private CoveragePlanPriceListValueObject? GetPriceList(CoveragePlan.CoveragePlanEntity entity, Guid priceListId)
    {
        if (priceListId == entity.ParentCoveragePlan?.PriceListId)
        {
            return entity.ParentCoveragePlan;
        }

        if (priceListId == entity.ComplementaryCoveragePlan?.PriceListId)
        {
            return entity.ComplementaryCoveragePlan;
        }

        // If the id matches none of the three slots, for example a price list attached to the
        // service but no longer on the plan, null tells the caller to skip the service.
        if (priceListId != entity.LastComplementaryCoveragePlan?.PriceListId)
        {
            return null;
        }

        return entity.LastComplementaryCoveragePlan;
    }

    protected override Dictionary<string, string> GetScopeInformation(CoveragePlanServiceGroupUpdatedEto eventData)
    {
        // Adds the tenant id and the comma-joined service ids to the base logging scope entries.
        Dictionary<string, string>? dictionary = base.GetScopeInformation(eventData);

        dictionary.Add("TenantId", eventData.TenantId.ToString());
        dictionary.Add("CoveragePlanServiceIds", eventData.CoveragePlanServiceIds.JoinAsString(","));

        return dictionary;
    }
}
