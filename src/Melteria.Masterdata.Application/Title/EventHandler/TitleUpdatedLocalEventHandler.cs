/*
 * Turns a local title-updated event into a distributed TitleUpdatedEto carrying the tenant name
 * and title name. The handler runs in a unit of work, and it adds TenantId and TitleId to the
 * scope information from the base class.
 */
using Melteria.Masterdata.State;
using Microsoft.Extensions.Logging;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Uow;

namespace Melteria.Masterdata.Title.EventHandler;

public class TitleUpdatedLocalEventHandler : LocalEventHandlerBase<TitleUpdatedLocalEventHandler, TitleUpdatedLocalEto>
{
    /// <summary>
    /// Resolved from the lazy service provider on first access.
    /// </summary>
    private IDistributedEventBus _distributedEventBus =>
        LazyServiceProvider.LazyGetRequiredService<IDistributedEventBus>();

    [UnitOfWork]
    public override async Task ProcessEventAsync(TitleUpdatedLocalEto eventData, string tenantName)
    {
        var titleUpdatedEto = new TitleUpdatedEto
        {
            TenantName = tenantName,
            TitleName = eventData.TitleName
        };
        // With the outbox and onUnitOfWorkComplete, the message is sent only after the surrounding
        // unit of work completes.
        await _distributedEventBus.PublishAsync(titleUpdatedEto, useOutbox: true, onUnitOfWorkComplete: true);
        Logger.LogDebug("Title Updated Distributed Event Published : {service}, Method : {method}", nameof(TitleUpdatedLocalEventHandler),"HandleEventAsync");
    }

    protected override Dictionary<string, string> GetScopeInformation(TitleUpdatedLocalEto eventData)
    {
        var propDetails = base.GetScopeInformation(eventData);
        // Dictionary.Add throws if the base dictionary already holds either key.
        propDetails.Add(nameof(eventData.TenantId), eventData.TenantId.ToString());
        propDetails.Add(nameof(eventData.TitleId), eventData.TitleId.ToString());
        return propDetails;
    }
}
