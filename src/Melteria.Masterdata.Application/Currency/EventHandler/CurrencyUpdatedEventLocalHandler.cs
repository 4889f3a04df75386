/*
 * Handles CurrencyUpdatedLocalEto events by passing the currency's id, code and name to
 * CoveragePlanManager, which updates the currency value object held by coverage plans. Success is
 * logged, failure is not, and the tenant and currency ids are added to the logging scope.
 */
using Melteria.Masterdata.Args.CoveragePlan;
using Melteria.Masterdata.CoveragePlan;
using Melteria.Masterdata.LocalEventArgs;
using Microsoft.Extensions.Logging;
using Volo.Abp.EventBus;

using Volo.Abp.Uow;
using Volo.Abp.Users;

namespace Melteria.Masterdata.Currency.EventHandler;
public class CurrencyUpdatedEventLocalHandler :
    LocalEventHandlerBase<CurrencyUpdatedEventLocalHandler, CurrencyUpdatedLocalEto>
{
    private CoveragePlanManager _coveragePlanManager =>
        LazyServiceProvider.LazyGetRequiredService<CoveragePlanManager>();

    
    /// <summary>
    /// ABP's unit of work wraps the call, so the coverage plan changes are committed together when
    /// the method completes.
    /// </summary>
    [UnitOfWork]
    public override async Task ProcessEventAsync(CurrencyUpdatedLocalEto eventData,
        string tenantName)
    {

        var result = await _coveragePlanManager.UpdateCoveragePlanCurrencyAsync(eventData.CurrencyId, eventData.CurrencyCode, eventData.CurrencyName);

        if (result.IsSuccess)
        {
            Logger.LogInformation("Coverage Plan Currency Value Object Updated {service}", nameof(CurrencyUpdatedEventLocalHandler));

        }
       
    }

    protected override Dictionary<string, string> GetScopeInformation(CurrencyUpdatedLocalEto eventData)
    {
        var information = base.GetScopeInformation(eventData);

        // Dictionary.Add throws if the base scope already holds either key, so these keys must
        // stay distinct from the ones the base adds.
        information.Add("TenantId", eventData.TenantId.ToString());
        information.Add("CurrencyId", eventData.CurrencyId.ToString());

        return information;
    }

}
