/*
 * Passes a provider's new code and name on to dependent data in three steps. It first updates the
 * insurance provider copy on coverage plans, then the default coverage provider on branches. Last,
 * it publishes a ProviderChangedDistributedEto that carries only the tenant and provider ids for
 * other services. Each update's result only decides whether a success line is logged, so the
 * distributed event is published even when both updates fail.
 */
namespace Melteria.Masterdata.Provider.EventHandler;

using Melteria.Masterdata.Branch;
using Melteria.Masterdata.CoveragePlan;

public class ProviderUpdatedLocalEventHandler : LocalEventHandlerBase<ProviderUpdatedLocalEventHandler,ProviderUpdatedLocalEto>
{
    private CoveragePlanManager _coveragePlanManager => LazyServiceProvider.LazyGetRequiredService<CoveragePlanManager>();
    private BranchManager _branchManager => LazyServiceProvider.LazyGetRequiredService<BranchManager>();
    /// <summary>
    /// Like the managers, the event bus is resolved lazily from the service provider on each
    /// access.
    /// </summary>
    private IDistributedEventBus _distributedEventBus => LazyServiceProvider.LazyGetRequiredService<IDistributedEventBus>();
    
    [UnitOfWork]
    public override async Task ProcessEventAsync(ProviderUpdatedLocalEto eventData, string tenantName)
    {
        var coveragePlanResult = await _coveragePlanManager.UpdateCoveragePlanInsuranceProviderAsync(eventData.ProviderId, eventData.ProviderCode, eventData.ProviderName);
        if(coveragePlanResult.IsSuccess)
        {
            Logger.LogInformation("Coverage Plan Provider Value Object Updated {service}",nameof(ProviderUpdatedLocalEventHandler));
        }
        
        var branchResult = await _branchManager.UpdateBranchDefaultCoverageProviderAsync(eventData.ProviderId, eventData.ProviderCode, eventData.ProviderName);
        if(branchResult.IsSuccess)
        {
            Logger.LogInformation("Branch Default Coverage Provider Updated {service}", nameof(ProviderUpdatedLocalEventHandler));
        }

        // distributed event to notify other services that the provider has changed
        await _distributedEventBus.PublishAsync(new ProviderChangedDistributedEto
        {
            TenantId = eventData.TenantId,
            ProviderId = eventData.ProviderId,
        });
    }
    
    protected override Dictionary<string, string> GetScopeInformation(ProviderUpdatedLocalEto eventData)
    {
        var scope = base.GetScopeInformation(eventData);
        // These Add calls throw if the base scope already contains either key.
        scope.Add("TenantId", eventData.TenantId.ToString());
        scope.Add("ProviderId", eventData.ProviderId.ToString());
        return scope;
    }
}
