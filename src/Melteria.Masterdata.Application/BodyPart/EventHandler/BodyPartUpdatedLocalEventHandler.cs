/*
 * Handles a local body-part-updated event by passing the event's body part id, code and name to
 * ServiceManager.UpdateServiceBodyPartAsync inside a unit of work, then logging. The log scope
 * adds the tenant and body part ids to the base entries.
 */
using Melteria.Masterdata.Service;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp.Guids;
using Volo.Abp.Uow;

namespace Melteria.Masterdata.BodyPart.EventHandler;

public class BodyPartUpdatedLocalEventHandler : LocalEventHandlerBase<BodyPartUpdatedLocalEventHandler, BodyPartUpdatedLocalEto>
{
    /// <summary>
    /// Resolved on first use through LazyServiceProvider, not through constructor injection.
    /// </summary>
    private ServiceManager _serviceManager => LazyServiceProvider.LazyGetRequiredService<ServiceManager>();

    /// <summary>
    /// Process Event
    /// </summary>
    [UnitOfWork]
    public async override Task ProcessEventAsync(BodyPartUpdatedLocalEto eventData, string tenantName)
    {
        await _serviceManager.UpdateServiceBodyPartAsync(
            bodyPartId: eventData.BodyPartId,
            bodyPartCode: eventData.BodyPartCode,
            bodyPartName: eventData.BodyPartName
        );

        // The {service} placeholder gets the handler's class name, not the body part.
        Logger.LogInformation("Service Body Part Value Object Updated {service}", nameof(BodyPartUpdatedLocalEventHandler));
    }

    /// <summary>
    /// Scope Information
    /// </summary>
    protected override Dictionary<string, string> GetScopeInformation(BodyPartUpdatedLocalEto eventData)
    {
        var scopeInformation = base.GetScopeInformation(eventData);
        // Dictionary.Add throws if the base scope already holds this key.
        scopeInformation.Add("TenantId", eventData.TenantId.ToString());
        scopeInformation.Add("BodyPartId", eventData.BodyPartId.ToString());
        return scopeInformation;
    }
}
