/*
 * When a provider is deleted, this handler removes each coverage plan whose insurance provider id
 * matches, logs that, and publishes a distributed provider-changed event with the tenant and
 * provider ids, all inside one unit of work.
 */
using Melteria.Masterdata.CoveragePlan;
using Melteria.Masterdata.LocalEventArgs;
using Microsoft.Extensions.Logging;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Uow;

namespace Melteria.Masterdata.Provider.EventHandler;

public class ProviderDeletedLocalEventHandler :
    LocalEventHandlerBase<ProviderDeletedLocalEventHandler, ProviderDeletedLocalEto>
{

    private CoveragePlanManager _coveragePlanManager =>
        LazyServiceProvider.LazyGetRequiredService<CoveragePlanManager>();
    private IDistributedEventBus _distributedEventBus =>
        LazyServiceProvider.LazyGetRequiredService<IDistributedEventBus>();

    [UnitOfWork]
    public override async Task ProcessEventAsync(ProviderDeletedLocalEto eventData, string tenantName)
    {
        // ToList runs the query and collects the matching ids before any delete begins; a provider
        // with no plans gives an empty list.
        var coveragePlanIds = (await _coveragePlanManager.GetQueryableAsync()).Value.Where(x => x.InsuranceProvider.InsuranceProviderId == eventData.ProviderId).Select(x => x.Id).ToList();
        await _coveragePlanManager.DeleteManyAsync(coveragePlanIds);
        Logger.LogInformation("Provider Coverage Plans Deleted {service}","ProviderDeletedLocalEventHandler");
        // Published only after the plan deletion returns without throwing.
        await _distributedEventBus.PublishAsync<ProviderChangedDistributedEto>(new ProviderChangedDistributedEto
        {
            TenantId = eventData.TenantId,
            ProviderId = eventData.ProviderId,
        });
    }

    protected override Dictionary<string, string> GetScopeInformation(ProviderDeletedLocalEto eventData)
        {
            var scopeData = base.GetScopeInformation(eventData);

            // Dictionary.Add throws if the base scope already holds either key.
            scopeData.Add("TenantId", eventData.TenantId.ToString());
            scopeData.Add("ProviderId", eventData.ProviderId.ToString());
            return scopeData;
        }
}
