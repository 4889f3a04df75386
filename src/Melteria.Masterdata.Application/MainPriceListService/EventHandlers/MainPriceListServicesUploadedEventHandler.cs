/*
 * Rebuilds the coverage plan service rows for every unlocked coverage plan whose parent,
 * complementary or last complementary slot points at the main price list that was just uploaded.
 * For each matching plan it reads the services of all its slot price lists and prices them per
 * slot. It then deletes the old rows in bulk and inserts the new ones in bulk. The whole run
 * shares one unit of work, and nothing is written until every read has succeeded.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melteria.Masterdata.Args.CoveragePlanService;
using Melteria.Masterdata.Args.MainPriceListService;
using Melteria.Masterdata.CoveragePlan;
using Melteria.Masterdata.CoveragePlanService;
using Melteria.Masterdata.LocalEventArgs.MainPriceListService;
using Volo.Abp;
using Volo.Abp.Guids;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Volo.Abp.Uow;

namespace Melteria.Masterdata.MainPriceListService.EventHandlers;

public class MainPriceListServicesUploadedEventHandler : LocalEventHandlerBase<MainPriceListServicesUploadedEventHandler, MainPriceListServicesUploadedLocalEto>
{
    /// <summary>
    /// Managers and the GUID generator are resolved through the lazy service provider each time
    /// these properties are read, not injected at construction.
    /// </summary>
    private CoveragePlanManager _coveragePlanManager => LazyServiceProvider.LazyGetRequiredService<CoveragePlanManager>();
    private CoveragePlanServiceManager _coveragePlanServiceManager =>
        LazyServiceProvider.LazyGetRequiredService<CoveragePlanServiceManager>();
    private MainPriceListServiceManager _mainPriceListServiceManager =>
        LazyServiceProvider.LazyGetRequiredService<MainPriceListServiceManager>();
    private IGuidGenerator _guidGenerator => LazyServiceProvider.LazyGetRequiredService<IGuidGenerator>();

    [UnitOfWork]
    public override async Task ProcessEventAsync(MainPriceListServicesUploadedLocalEto eventData, string tenantName)
    {
        var coveragePlanQuery = await _coveragePlanManager.GetQueryableAsync();
        // A failed read logs and returns before any delete or insert, so existing rows stay as
        // they were.
        if (coveragePlanQuery.IsFailed)
        {
            Logger.LogCritical("Failed getting Coverage Plan query in {service}, Error {error}", 
                nameof(MainPriceListServicesUploadedEventHandler), coveragePlanQuery.Errors);

            return;
        }
        
        // Since && binds tighter than ||, each slot is null-checked before its price list id is
        // compared. A plan matches if any one slot uses the uploaded list, and locked plans are
        // excluded.
        var coveragePlans = coveragePlanQuery.Value
            .Where(cp => (cp.ParentCoveragePlan != null && cp.ParentCoveragePlan.PriceListId == eventData.MainPriceListId ||
                          cp.ComplementaryCoveragePlan != null && cp.ComplementaryCoveragePlan.PriceListId == eventData.MainPriceListId ||
                          cp.LastComplementaryCoveragePlan != null && cp.LastComplementaryCoveragePlan.PriceListId == eventData.MainPriceListId ) && 
                         !cp.LockSynchronization).ToList();
        
        var servicesToAddOrUpdate = new List<CoveragePlanServiceEntity>();

        // A matching plan is rebuilt from every slot it has, including slots whose lists were not
        // the one uploaded.
        foreach (var coveragePlan in coveragePlans)
        {
            var coverageServicesToAddOrUpdate = new List<CoveragePlanServiceEntity>();
            
            if (coveragePlan.ParentCoveragePlan != null)
            {
                var mainPriceListServicesQueryResult = await _mainPriceListServiceManager.GetQueryableByMainPriceListIdAsync(
                    new MainPriceListServiceCreateFilteredQueryArgs{MainPriceListId = coveragePlan.ParentCoveragePlan.PriceListId});
                
                if (mainPriceListServicesQueryResult.IsFailed)
                {
                    Logger.LogCritical("Failed getting Parent Price List Services in {service}, Error {error}", 
                        nameof(MainPriceListServicesUploadedEventHandler), mainPriceListServicesQueryResult.Errors);

                    // This return leaves the loop and the handler at once, so no plan is updated,
                    // even ones already processed.
                    return;
                }
                
                coverageServicesToAddOrUpdate.AddRange(
                    GetCoveragePlanServiceEntity(coveragePlan, coveragePlan.ParentCoveragePlan, await mainPriceListServicesQueryResult.Value.ToListAsync()));
            }
            
            if (coveragePlan.ComplementaryCoveragePlan != null)
            {
                
                var mainPriceListServicesQueryResult = await _mainPriceListServiceManager.GetQueryableByMainPriceListIdAsync(
                    new MainPriceListServiceCreateFilteredQueryArgs{MainPriceListId = coveragePlan.ComplementaryCoveragePlan.PriceListId});
                
                if (mainPriceListServicesQueryResult.IsFailed)
                {
                    Logger.LogCritical("Failed getting Complementary Price List Services in {service}, Error {error}", 
                        nameof(MainPriceListServicesUploadedEventHandler), mainPriceListServicesQueryResult.Errors);

                    return;
                }
                
                // Earlier slots win when the same service appears twice. If the parent list holds
                // services A and B and the complementary list holds B and C, only C is taken from
                // the complementary list, and B keeps its parent pricing.
                var serviceIds = coverageServicesToAddOrUpdate.Select(s => s.Service.Id);
                var mainPriceListServices = await mainPriceListServicesQueryResult.Value.Where(s => !serviceIds.Contains(s.Service.Id)).ToListAsync();
                
                coverageServicesToAddOrUpdate.AddRange(
                    GetCoveragePlanServiceEntity(coveragePlan, coveragePlan.ComplementaryCoveragePlan, mainPriceListServices));
            }
            
            if (coveragePlan.LastComplementaryCoveragePlan != null)
            {
                var mainPriceListServicesQueryResult = await _mainPriceListServiceManager.GetQueryableByMainPriceListIdAsync(
                    new MainPriceListServiceCreateFilteredQueryArgs{MainPriceListId = coveragePlan.LastComplementaryCoveragePlan.PriceListId});
                
                if (mainPriceListServicesQueryResult.IsFailed)
                {
                    Logger.LogCritical("Failed getting Last Complementary Price List Services in {service}, Error {error}", 
                        nameof(MainPriceListServicesUploadedEventHandler), mainPriceListServicesQueryResult.Errors);

                    return;
                }
                
                // The exclusion now covers services from both the parent and the complementary
                // slots.
                var serviceIds = coverageServicesToAddOrUpdate.Select(s => s.Service.Id);
                var mainPriceListServices = await mainPriceListServicesQueryResult.Value.Where(s => !serviceIds.Contains(s.Service.Id)).ToListAsync();
                
                coverageServicesToAddOrUpdate.AddRange(
                    GetCoveragePlanServiceEntity(coveragePlan, coveragePlan.LastComplementaryCoveragePlan, mainPriceListServices));
            }

            servicesToAddOrUpdate.AddRange(coverageServicesToAddOrUpdate);
        }

        var coveragePlanServicesQuery = await _coveragePlanServiceManager.GetQueryableAsync();
        if (coveragePlanServicesQuery.IsFailed)
        {
            Logger.LogCritical("Failed getting Coverage Plan Service query in {service}, Error {error}", 
                nameof(MainPriceListServicesUploadedEventHandler), coveragePlanServicesQuery.Errors);

            return;
        }

        var coveragePlanIds = coveragePlans.Select(x=>x.Id).ToList();
        // Old rows are removed if they belong to the uploaded main price list or to any selected
        // plan, unless their plan is locked. This lets the insert that follows replace them
        // wholesale.
        var servicesToDelete = await coveragePlanServicesQuery
            .Value.Where(s => (s.MainPriceList != null && s.MainPriceList.Id == eventData.MainPriceListId || coveragePlanIds.Contains(s.CoveragePlan.Id))
                              && !s.CoveragePlan.LockSynchronization).ToListAsync();

        // The delete runs before the insert so the freshly built rows are not removed with the old
        // ones. If the delete fails, the handler returns before inserting.
        var deleteResult = await _coveragePlanServiceManager.BulkDeleteAsync(servicesToDelete, coveragePlanIds);
        
        if (deleteResult.IsFailed)
        {
            Logger.LogCritical("Failed deleting Coverage Plan Service in {service}, Error {error}", 
                nameof(MainPriceListServicesUploadedEventHandler), deleteResult.Errors);

            return;
        }
        
        var updatedResult = await _coveragePlanServiceManager.BulkInsertAsync(servicesToAddOrUpdate, coveragePlanIds);
        
        // Unlike the earlier failures, which only log and return, a failed insert throws an
        // AbpException. By then the delete has already been issued, and the exception carries the
        // joined error list out of the handler.
        if (updatedResult.IsSuccess)
            Logger.LogInformation("Coverage Plan Price List Service Updated {service}", 
                nameof(MainPriceListServicesUploadedEventHandler));
        else
            throw new AbpException($"Failed inserting Coverage Plan Service in {nameof(MainPriceListServicesUploadedEventHandler)}, Error {string.Join(", ", updatedResult.Errors)}");
    }

    /// <summary>
    /// Turns each main price list service into a new coverage plan service entity. Its prices come
    /// from the service price and deposit, adjusted by this slot's percentage, coverage percentage
    /// and increase flag. Each entity gets its own generated id and copies of the plan and price
    /// list details.
    /// </summary>
    private List<CoveragePlanServiceEntity> GetCoveragePlanServiceEntity(CoveragePlanEntity coveragePlan, CoveragePlanPriceListValueObject priceList, IReadOnlyCollection<MainPriceListServiceEntity> services)
    {
        return services.Select(s =>
        {
            // The tuple order must match what CalculateServicePrices returns, because the five
            // values are passed to the entity factory in this order.
            var (servicePrice, deposit, priceUsd, coverageValue, additionalValue) = 
                _coveragePlanServiceManager.CalculateServicePrices(s.ServicePrice, s.Deposit, priceList.Percentage, 
                    priceList.CoveragePercentage, priceList.IsIncrease);

            var coveragePlanArgs = new CreateUpdateCoveragePlanValueObjectArgs
            {
                Id = coveragePlan.Id, Code = coveragePlan.Code, Name = coveragePlan.Name, 
                LockSynchronization = coveragePlan.LockSynchronization, 
                ForceUseOfProviderServiceCode = coveragePlan.ForceUseOfProviderServiceCode,
            };

            var priceListValueObjectArgs = new CoveragePlanMainPriceListValueObjectArgs
            {
                Id = priceList.PriceListId, Code = priceList.PriceListCode, Name = priceList.PriceListName, 
                Percentage = priceList.Percentage, CoveragePercentage = priceList.CoveragePercentage, IsIncrease = priceList.IsIncrease
            };
            
            return CoveragePlanServiceEntity.Create(s.ToCreateCoveragePlanServiceArgs(_guidGenerator.Create(), priceListValueObjectArgs, 
                coveragePlanArgs, servicePrice, deposit, priceUsd, coverageValue, additionalValue, priceList.CoveragePercentage));
        }).ToList();
    }

    protected override Dictionary<string, string> GetScopeInformation(
        MainPriceListServicesUploadedLocalEto eventData)
    {
        // Dictionary.Add throws if the base scope already holds either key.
        var scopeData = base.GetScopeInformation(eventData);

        scopeData.Add("TenantId", eventData.TenantId.ToString());
        scopeData.Add("MainPriceListId", eventData.MainPriceListId.ToString());

        return scopeData;
    }
}
