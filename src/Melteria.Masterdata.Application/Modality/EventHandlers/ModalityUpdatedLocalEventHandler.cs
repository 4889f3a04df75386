/*
 * Handles the local event raised when a modality is updated. It reloads the modality entity by id.
 * It copies the entity's code, name and patient max weight into the value object held by modality
 * services. If that update succeeds, it publishes a ModalityChangedDistributedEto. Each failure is
 * logged as critical and stops the handler before the distributed event. All steps share one ABP
 * unit of work.
 */
using FluentResults;
using Melteria.Masterdata.Args.ModalityService;
using Melteria.Masterdata.LocalEventArgs;
using Melteria.Masterdata.ModalityService;
using Microsoft.Extensions.Logging;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Uow;

namespace Melteria.Masterdata.Modality.EventHandlers;

public class ModalityUpdatedLocalEventHandler
    : LocalEventHandlerBase<ModalityUpdatedLocalEventHandler, ModalityUpdatedLocalEto>
{
    private ModalityManager _modalityManager => LazyServiceProvider.LazyGetRequiredService<ModalityManager>();

    private ModalityServiceManager _modalityServiceManager =>
        LazyServiceProvider.LazyGetRequiredService<ModalityServiceManager>();

    private IDistributedEventBus _distributedEventBus =>
        LazyServiceProvider.LazyGetRequiredService<IDistributedEventBus>();

    [UnitOfWork]
    public override async Task ProcessEventAsync(ModalityUpdatedLocalEto eventData, string tenantName)
    {
        // Values are read from the stored entity, not from the event, so the propagated copy
        // reflects the state loaded in this unit of work.
        Result<ModalityEntity> modalityEntity = await _modalityManager.GetAsync(eventData.ModalityId);
        if (modalityEntity.IsFailed)
        {
            Logger.LogCritical(
                "Unable to Find Modality Entity With Id: {id}, The Following Errors were Detected: {errors}",
                eventData.ModalityId, modalityEntity.Errors);
            // A missing entity ends processing here, so modality services and the distributed bus
            // are left untouched.
            return;
        }

        // Only Id, Code, Name and PatientMaxWeight are propagated. Changes to other modality
        // fields do not reach this value object through this handler.
        ModalityServiceModalityValueObjectArgs args = new()
        {
            Id = eventData.ModalityId,
            Code = modalityEntity.Value.Code,
            Name = modalityEntity.Value.Name,
            PatientMaxWeight = modalityEntity.Value.PatientMaxWeight
        };

        var updateModalityServiceResult =
            await _modalityServiceManager.UpdateModalityValueObjectAsync(args);

        if (updateModalityServiceResult.IsFailed)
        {
            Logger.LogCritical(
                "Unable to Update Modality Service Modalities, The Following Errors were Detected: {errors}, Modality: {Modality}, Handler: {handler}",
                updateModalityServiceResult.Errors, nameof(ModalityUpdatedLocalEventHandler),
                nameof(HandleEventAsync));
            return;
        }

        Logger.LogInformation(
            "Modality Service Modalities Updated Successfully, Modality : {Modality}, Method : {method}",
            nameof(ModalityUpdatedLocalEventHandler), nameof(HandleEventAsync));

        // Published only after a successful value-object update.
        await _distributedEventBus.PublishAsync(
            new ModalityChangedDistributedEto
            {
                TenantId = eventData.TenantId,
                ModalityId = eventData.ModalityId
            });
    }

    protected override Dictionary<string, string> GetScopeInformation(ModalityUpdatedLocalEto eventData)
    {
        var scope = base.GetScopeInformation(eventData);
        scope.Add("TenantId", eventData.TenantId.ToString());
        scope.Add("ModalityId", eventData.ModalityId.ToString());
        return scope;
    }
}
