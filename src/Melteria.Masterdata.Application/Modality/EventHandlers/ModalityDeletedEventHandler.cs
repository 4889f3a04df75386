/*
 * Handles the local event raised when a modality is deleted. It asks ModalityServiceManager to
 * delete the modality from modality services and logs the outcome. Only on success does it publish
 * a ModalityChangedDistributedEto with the tenant and modality ids. The whole handler runs inside
 * an ABP unit of work.
 */
using Melteria.Masterdata.LocalEventArgs;
using Melteria.Masterdata.ModalityService;
using Microsoft.Extensions.Logging;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Uow;

namespace Melteria.Masterdata.Modality.EventHandlers;

public class ModalityDeletedEventHandler
    : LocalEventHandlerBase<ModalityDeletedEventHandler, ModalityDeletedLocalEto>
{
    /// <summary>
    /// Resolved through LazyServiceProvider on access, so the handler needs no constructor
    /// injection.
    /// </summary>
    private ModalityServiceManager _modalityServiceManager =>
        LazyServiceProvider.LazyGetRequiredService<ModalityServiceManager>();

    private IDistributedEventBus _distributedEventBus =>
        LazyServiceProvider.LazyGetRequiredService<IDistributedEventBus>();

    [UnitOfWork]
    public override async Task ProcessEventAsync(ModalityDeletedLocalEto eventData, string tenantName)
    {
        var deleteModalityServiceResult =
            await _modalityServiceManager.DeleteModalityServiceAsync(eventData.ModalityId);

        // A failed delete is logged as critical and ends the handler, so no distributed change
        // event goes out for it.
        if (deleteModalityServiceResult.IsFailed)
        {
            Logger.LogCritical(
                "Unable to Delete Modality Service Modalities, The Following Errors were Detected: {errors}, Modality: {Modality}, Handler: {handler}",
                deleteModalityServiceResult.Errors, nameof(ModalityDeletedEventHandler),
                nameof(HandleEventAsync));
            return;
        }

        Logger.LogInformation(
            "Modality Service Modalities Deleted Successfully, Modality : {Modality}, Method : {method}",
            nameof(ModalityDeletedEventHandler), nameof(HandleEventAsync));

        await _distributedEventBus.PublishAsync(
            new ModalityChangedDistributedEto()
                { TenantId = eventData.TenantId, ModalityId = eventData.ModalityId });
    }

    protected override Dictionary<string, string> GetScopeInformation(ModalityDeletedLocalEto eventData)
    {
        var scope = base.GetScopeInformation(eventData);
        // Dictionary.Add throws if the base scope already contains either key.
        scope.Add("TenantId", eventData.TenantId.ToString());
        scope.Add("ModalityId", eventData.ModalityId.ToString());
        return scope;
    }
}
