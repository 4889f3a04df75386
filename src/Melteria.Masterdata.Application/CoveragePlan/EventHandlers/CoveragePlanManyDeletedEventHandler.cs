/*
 * Handles the local event for a bulk coverage plan deletion. It deletes the coverage plan services
 * of all listed plan ids in one call inside a unit of work and logs when that succeeds.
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
    public class CoveragePlanManyDeletedEventHandler : LocalEventHandlerBase<CoveragePlanManyDeletedEventHandler, CoveragePlanManyDeletedEto>
    {
        private CoveragePlanServiceManager _coveragePlanServiceManager => LazyServiceProvider.LazyGetRequiredService<CoveragePlanServiceManager>();

        [UnitOfWork]
        public override async Task ProcessEventAsync(CoveragePlanManyDeletedEto eventData, string tenantName)
        {
            // A failed result is neither logged nor rethrown. Unlike the single-delete handler,
            // this handler publishes no distributed change event.
            var deletedResult = await _coveragePlanServiceManager.DeleteCoveragePlanServicesAsync(eventData.CoveragePlanIds);

            if (deletedResult.IsSuccess)
            {
                Logger.LogInformation("Coverage Plan Services Deleted {service}", nameof(CoveragePlanManyDeletedEventHandler));
            }

        }

        /// <summary>
        /// Only the tenant id is added to the log scope, because this event carries a list of plan
        /// ids rather than a single one.
        /// </summary>
        protected override Dictionary<string, string> GetScopeInformation(CoveragePlanManyDeletedEto eventData)
        {
            var scopeInformation = base.GetScopeInformation(eventData);
            scopeInformation.Add("TenantId", eventData.TenantId.ToString());
            return scopeInformation;
        }
    }
}
