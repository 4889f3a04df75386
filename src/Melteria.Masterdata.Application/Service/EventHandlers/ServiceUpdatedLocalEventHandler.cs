/*
 * Copies a changed service's current data into three dependent stores: main price lists, coverage
 * plans and modality services. It then announces the change on the distributed event bus. The
 * service is reloaded by id, and each store gets its own argument object built from that single
 * snapshot. The steps run in a fixed order, and each runs only if the previous one succeeded. Any
 * failure logs the errors and returns, so later stores are left untouched and no distributed event
 * is sent. All managers are resolved lazily from the handler's service provider.
 */
using System.Collections.Generic;
using Melteria.Masterdata.Args.MainPriceListService;
using Melteria.Masterdata.MainPriceListService;
using Melteria.Masterdata.CoveragePlanService;
using Melteria.Masterdata.ModalityService;
using Melteria.Masterdata.LocalEventArgs;
using System.Threading.Tasks;
using Volo.Abp.Uow;
using Microsoft.Extensions.Logging;
using Melteria.Masterdata.Args.CoveragePlanService;
using Melteria.Masterdata.Args.ModalityService;
using Volo.Abp.EventBus.Distributed;

namespace Melteria.Masterdata.Service.EventHandlers;

public class ServiceUpdatedLocalEventHandler :
    LocalEventHandlerBase<ServiceUpdatedLocalEventHandler, ServiceUpdatedLocalEto>
{
    private ServiceManager _serviceManager => LazyServiceProvider.LazyGetRequiredService<ServiceManager>();
    private MainPriceListServiceManager _mainPriceListServiceManager => LazyServiceProvider
                                    .LazyGetRequiredService<MainPriceListServiceManager>();
    private CoveragePlanServiceManager _coveragePlanServiceManager => LazyServiceProvider.LazyGetRequiredService<CoveragePlanServiceManager>();

    private ModalityServiceManager _modalityServiceManager => LazyServiceProvider.LazyGetRequiredService<ModalityServiceManager>();
    private IDistributedEventBus _distributedEventBus => LazyServiceProvider.LazyGetRequiredService<IDistributedEventBus>();

    /// <summary>
    /// The updates share the unit of work this attribute provides. A failed step ends the method
    /// with a return rather than an exception, so this code does not itself undo stores already
    /// updated by earlier steps.
    /// </summary>
    [UnitOfWork]
    public override async Task ProcessEventAsync(ServiceUpdatedLocalEto eventData, string tenantName)
    {
        // The data to copy comes from this lookup rather than from the event. The event only
        // supplies the service and tenant ids.
        var serviceEntity = await _serviceManager.GetAsync(eventData.ServiceId);

        // A missing service stops the handler before any store is touched, and no change event is
        // published.
        if (serviceEntity.IsFailed)
        {
            Logger.LogCritical("Unable to Find Service Entity With Id: {id}, " +
                               "The Following Errors were Detected: {errors}",
                                eventData.ServiceId,
                                serviceEntity.Errors);
            return;
        }

        // Main price lists get the widest copy, including the Discountable, PreAuthorization,
        // Refundable and Taxable flags and DefaultReportingTime. The coverage plan and modality
        // copies below leave these out.
        var updateServiceArgs = new UpdateServiceValueObjectArgs
        {
            Id = eventData.ServiceId,
            Code = serviceEntity.Value.Code,
            HISCode = serviceEntity.Value.HISCode,
            Name = serviceEntity.Value.Name,
            SecondaryLanguageName = serviceEntity.Value.SecondaryLanguageName,
            ServiceType = serviceEntity.Value.ServiceType,
            Discountable = serviceEntity.Value.Discountable,
            PreAuthorization = serviceEntity.Value.PreAuthorization,
            Refundable = serviceEntity.Value.Refundable,
            Taxable = serviceEntity.Value.Taxable,
            ServiceGroupId = serviceEntity.Value.ServiceGroup.ServiceGroupId,
            ServiceGroupName = serviceEntity.Value.ServiceGroup.ServiceGroupName,
            RequiredPerformaingPhyscian = serviceEntity.Value.RequiredPerformaingPhyscian,
            DefaultReportingTime = serviceEntity.Value.DefaultReportingTime,
            RequireLTRT = serviceEntity.Value.RequireLTRT
        };
        var result = await _mainPriceListServiceManager
                        .UpdateMainPriceListsServiceAsync(updateServiceArgs);

        if (result.IsFailed)
        {
            Logger.LogCritical("Unable to Update Main Price Lists' Services, " +
                               "The Following Errors were Detected: {errors}, Service: {service}, Handler: {handler}",
                               result.Errors,
                               nameof(ServiceUpdatedLocalEventHandler),
                               nameof(HandleEventAsync));
            return;
        }

        Logger.LogInformation("Main Price Lists' Services Updated Successfully, Service : {service}, Method : {method}",
                               nameof(ServiceUpdatedLocalEventHandler),
                               nameof(HandleEventAsync));

        // Coverage plan services receive identity, naming, type, group and the physician and LTRT
        // requirement flags. The service id is taken from the event, and the rest from the
        // reloaded entity.
        var args = new CreateUpdateCoveragePlanServiceValueObjectArgs
        {
            ServiceId = eventData.ServiceId,
            ServiceCode = serviceEntity.Value.Code,
            ServiceHisCode = serviceEntity.Value.HISCode,
            ServiceName = serviceEntity.Value.Name,
            SecondaryLanguageName = serviceEntity.Value.SecondaryLanguageName,
            ServiceType = serviceEntity.Value.ServiceType,
            ServiceGroupId = serviceEntity.Value.ServiceGroup.ServiceGroupId,
            ServiceGroupName = serviceEntity.Value.ServiceGroup.ServiceGroupName,
            RequiredPerformaingPhyscian = serviceEntity.Value.RequiredPerformaingPhyscian,
            RequireLTRT = serviceEntity.Value.RequireLTRT
        };

        var coveragePlanResult = await _coveragePlanServiceManager.CoveragePlanServicesUpdateDataAsync(args);

        if (coveragePlanResult.IsFailed)
        {
            Logger.LogCritical("Unable to Update Coverage Plan Services, " +
                               "The Following Errors were Detected: {errors}, Service: {service}, Handler: {handler}",
                               coveragePlanResult.Errors,
                               nameof(ServiceUpdatedLocalEventHandler),
                               nameof(HandleEventAsync));
            return;
        }

        Logger.LogInformation("Coverage Plan Services Updated {service}",
                              nameof(ServiceUpdatedLocalEventHandler));

        // Modality services take only identity and naming fields plus ExamGender, which the other
        // two copies do not carry.
        var updateModalityArgs = new ModalityServiceValueObjectArgs
        {
            Id = eventData.ServiceId,
            Code = serviceEntity.Value.Code,
            Name = serviceEntity.Value.Name,
            SecondaryLanguageName = serviceEntity.Value.SecondaryLanguageName,
            ExamGender = serviceEntity.Value.ExamGender
        };

        var modalityResult = await _modalityServiceManager.UpdateServiceValueObjectAsync(updateModalityArgs);

        if (modalityResult.IsFailed)
        {
            Logger.LogCritical("Unable to Update Modality Service Services, " +
                               "The Following Errors were Detected: {errors}, Service: {service}, Handler: {handler}",
                               modalityResult.Errors,
                               nameof(ServiceUpdatedLocalEventHandler),
                               nameof(HandleEventAsync));
            return;
        }

        Logger.LogInformation("Modality Service Services Value Object Updated {service}",
                              nameof(ServiceUpdatedLocalEventHandler));

        // This event is reached only after all three updates report success. With
        // onUnitOfWorkComplete set to true, it is sent when the method's unit of work completes.
        await _distributedEventBus.PublishAsync(new ServiceChangedDistributedEto
        {
            TenantId = eventData.TenantId,
            ServiceId = eventData.ServiceId,
        }, true); 
    }

    /// <summary>
    /// These keys join the base scope information so the handler's log entries can carry the tenant
    /// and service ids.
    /// </summary>
    protected override Dictionary<string, string> GetScopeInformation(ServiceUpdatedLocalEto eventData)
    {
        var scopeInfo = base.GetScopeInformation(eventData);

        scopeInfo.Add("TenantId", $"{eventData.TenantId}");
        scopeInfo.Add("ServiceId", $"{eventData.ServiceId}");

        return scopeInfo;
    }
}
