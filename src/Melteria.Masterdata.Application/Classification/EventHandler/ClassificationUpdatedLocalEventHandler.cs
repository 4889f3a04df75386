/*
 * Keeps services in step with a changed classification. On a classification-updated local event,
 * it has ServiceManager rewrite the classification id, code and name stored on services, then logs
 * the update. GetScopeInformation adds the tenant and classification ids to the base entries.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp.EventBus;
using Volo.Abp.Uow;
using Microsoft.Extensions.Logging;
using Melteria.Masterdata.LocalEventArgs;
using Melteria.Masterdata.Service;

namespace Melteria.Masterdata.Classification.EventHandler;

public class ClassificationUpdatedLocalEventHandler :
    LocalEventHandlerBase<ClassificationUpdatedLocalEventHandler, ClassificationUpdatedLocalEto>
{
    private ServiceManager _serviceManager =>
        LazyServiceProvider.LazyGetRequiredService<ServiceManager>();
    
    /// <summary>
    /// The unit of work wraps the service update, so its changes are saved together when the method
    /// completes.
    /// </summary>
    [UnitOfWork]
    public override async Task ProcessEventAsync(ClassificationUpdatedLocalEto eventData, string tenantName)
    {
        // There is no existence check first, and the returned outcome is not inspected, so the log
        // line below is written whether or not the update did anything.
        await _serviceManager.UpdateServiceClassificationAsync(eventData.ClassificationId, eventData.ClassificationCode,
            eventData.ClassificationName);
        Logger.LogInformation("Service Classification Value Object Updated {service}", nameof(ClassificationUpdatedLocalEventHandler));
    }
    
    protected override Dictionary<string, string> GetScopeInformation(ClassificationUpdatedLocalEto eventData)
    {
        var information = base.GetScopeInformation(eventData);
        information.Add("TenantId", eventData.TenantId.ToString());
        information.Add("ClassificationId", eventData.ClassificationId.ToString());
        return information;
    }
}
