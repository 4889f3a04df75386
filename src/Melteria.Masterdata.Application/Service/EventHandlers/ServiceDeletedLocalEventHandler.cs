/*
 * Handles a local event for a deleted service. It removes that service from the main price lists
 * inside its own unit of work, then announces the change on the distributed event bus. If the
 * removal fails, it logs the errors and returns before completing the unit of work or publishing
 * anything. Its dependencies are resolved lazily from the handler's service provider each time
 * they are read.
 */
using System.Collections.Generic;
using Melteria.Masterdata.MainPriceListService;
using Melteria.Masterdata.LocalEventArgs;
using System.Threading.Tasks;
using Volo.Abp.Uow;
using Microsoft.Extensions.Logging;
using Volo.Abp.EventBus.Distributed;

namespace Melteria.Masterdata.Service.EventHandlers;

public class ServiceDeletedLocalEventHandler :
    LocalEventHandlerBase<ServiceDeletedLocalEventHandler, ServiceDeletedLocalEto>
{
    private MainPriceListServiceManager _mainPriceListServiceManager => LazyServiceProvider
                                    .LazyGetRequiredService<MainPriceListServiceManager>();
    private IUnitOfWorkManager _unitOfWorkManager => LazyServiceProvider.LazyGetRequiredService<IUnitOfWorkManager>();
    private IDistributedEventBus _distributedEventBus => LazyServiceProvider.LazyGetRequiredService<IDistributedEventBus>();

    public override async Task ProcessEventAsync(ServiceDeletedLocalEto eventData, string tenantName)
    {
        // requiresNew gives the deletion a separate unit of work from any ambient one, so its
        // commit depends only on CompleteAsync below.
        using (var uow = _unitOfWorkManager.Begin(requiresNew: true))
        {
            var result = await _mainPriceListServiceManager.DeleteMainPriceListsServiceAsync(eventData.ServiceId);

            if (result.IsFailed)
            {
                Logger.LogCritical("Unable to Delete Main Price Lists' Service, The Following Errors were Detected: {errors}", result.Errors);
                return;
            }

            // This check only controls the success log. A failed result has already returned, so
            // the unit of work is completed for every result that reaches this point.
            if (result.IsSuccess)
                Logger.LogInformation("Main Price Lists' Service Name Deleted Successfully, Service : {service}, Method : {method}",
                                       nameof(ServiceDeletedLocalEventHandler),
                                       nameof(HandleEventAsync));

            await uow.CompleteAsync();
        }

        // Publishing happens after the inner unit of work is disposed, so the deletion is already
        // committed. The second argument is ABP's onUnitOfWorkComplete flag.
        await _distributedEventBus.PublishAsync(new ServiceChangedDistributedEto
        {
            TenantId = eventData.TenantId,
            ServiceId = eventData.ServiceId,
        }, true);
    }

    /// <summary>
    /// Dictionary.Add needs "TenantId" and "ServiceId" to be absent from the base dictionary.
    /// </summary>
    protected override Dictionary<string, string> GetScopeInformation(ServiceDeletedLocalEto eventData)
    {
        var scopeInfo = base.GetScopeInformation(eventData);

        scopeInfo.Add("TenantId", $"{eventData.TenantId}");
        scopeInfo.Add("ServiceId", $"{eventData.ServiceId}");

        return scopeInfo;
    }
}
