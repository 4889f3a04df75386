/*
 * Handles the local event raised when one coverage plan is deleted. Inside a unit of work, it
 * deletes that plan's coverage plan services. Only if that succeeds does it publish a distributed
 * change event carrying the tenant and plan ids. Both managers are resolved lazily from the base
 * class's service provider, and the log scope gains the tenant and plan ids.
 */
using Melteria.Masterdata.CoveragePlanService;
using Melteria.Masterdata.LocalEventArgs.CoveragePlan;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp.EventBus;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Uow;

namespace Melteria.Masterdata.CoveragePlan.EventHandlers
{
    public class CoveragePlanDeletedEventHandler : LocalEventHandlerBase<CoveragePlanDeletedEventHandler, CoveragePlanDeletedEto>
    {
        private CoveragePlanServiceManager _coveragePlanServiceManager => LazyServiceProvider.LazyGetRequiredService<CoveragePlanServiceManager>();

        private IDistributedEventBus _distributedEventBus => LazyServiceProvider.LazyGetRequiredService<IDistributedEventBus>();

        [UnitOfWork]
        public override async Task ProcessEventAsync(CoveragePlanDeletedEto eventData, string tenantName)
        {
            // The single id is wrapped in a one-element collection so that the bulk delete method
            // can be reused for one plan.
            var deletedResult = await _coveragePlanServiceManager.DeleteCoveragePlanServicesAsync([eventData.CoveragePlanId]);

            if (deletedResult.IsSuccess)
            {
                Logger.LogInformation("Coverage Plan Service Deleted {service}", nameof(CoveragePlanDeletedEventHandler));
            }
            else
            {
                Logger.LogCritical("Error while deleting the coverage plan services: {errors}", deletedResult.Errors);
                // Returning here skips the distributed publish, so the change event goes out only
                // after the plan's services have been removed.
                return;
            }

            await _distributedEventBus.PublishAsync(
               new CoveragePlanChangedDistributedEto
               {
                   TenantId = eventData.TenantId,
                   CoveragePlanId = eventData.CoveragePlanId,
               });
        }

        protected override Dictionary<string, string> GetScopeInformation(CoveragePlanDeletedEto eventData)
        {
            var scopeInformation = base.GetScopeInformation(eventData);
            scopeInformation.Add("TenantId", eventData.TenantId.ToString());
            scopeInformation.Add("CoveragePlanId", eventData.CoveragePlanId.ToString());
            return scopeInformation;
        }
    }
}
