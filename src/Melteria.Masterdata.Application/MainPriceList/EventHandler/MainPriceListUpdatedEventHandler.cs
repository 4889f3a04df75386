/*
 * Reacts to a main price list update by copying the list's new id, code and name into the price
 * list values held by coverage plans, then into those held by coverage plan services. Both
 * managers are resolved lazily and called in turn inside one unit of work. A success is logged for
 * each, while a failed result is neither logged nor thrown.
 */
using Melteria.Masterdata.CoveragePlan;
using Melteria.Masterdata.CoveragePlanService;
using Melteria.Masterdata.LocalEventArgs.MainPriceList;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp.Uow;

namespace Melteria.Masterdata.MainPriceList.EventHandler;
public class MainPriceListUpdatedEventHandler : LocalEventHandlerBase<MainPriceListUpdatedEventHandler, MainPriceListUpdatedLocalEto>
{
    private CoveragePlanManager _coveragePlanManager => LazyServiceProvider.LazyGetRequiredService<CoveragePlanManager>();
    private CoveragePlanServiceManager _coveragePlanServiceManager => LazyServiceProvider.LazyGetRequiredService<CoveragePlanServiceManager>();

    /// <summary>
    /// Extends the base logging scope with the tenant and price list ids; Dictionary.Add throws if
    /// the base scope already holds either key.
    /// </summary>
    protected override Dictionary<string, string> GetScopeInformation(MainPriceListUpdatedLocalEto eventData)
    {
        var scope = base.GetScopeInformation(eventData);

        scope.Add("TenantId", eventData.TenantId.ToString());
        scope.Add("MainPriceListId", eventData.MainPriceListId.ToString());

        return scope;
    }

    [UnitOfWork]
    public override async Task ProcessEventAsync(MainPriceListUpdatedLocalEto eventData, string tenantName)
    {
        // Runs before the service update, and its outcome does not stop the second call.
        var coveragePlanUpdatedResult = await _coveragePlanManager.UpdateCoveragePlanPriceListsAsync(eventData.MainPriceListId, eventData.MainPriceListCode, eventData.MainPriceListName);

        if (coveragePlanUpdatedResult.IsSuccess)
        {
            Logger.LogInformation("Coverage Plan Price List Value Object Updated {service}", nameof(MainPriceListUpdatedEventHandler));
        }

        var coveragePlanServiceUpdatedResult = await _coveragePlanServiceManager.UpdateCoveragePlanPriceListsAsync(eventData.MainPriceListId, eventData.MainPriceListCode, eventData.MainPriceListName);

        if (coveragePlanServiceUpdatedResult.IsSuccess)
        {
            Logger.LogInformation("Coverage Plan Service Price List Value Object Updated {service}", nameof(MainPriceListUpdatedEventHandler));
        }
    }
}
