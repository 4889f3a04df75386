/*
 * Handles a local coverage plan update event. It reloads the plan and copies its current data to
 * dependent records: first the value-object snapshot held by coverage plan services, then the
 * default coverage plan code and name on branches. Both copies run only when the reload succeeds,
 * inside the same unit of work, and a failed copy is not logged. The distributed change event is
 * published in every case, even when the plan could not be loaded.
 */
using Melteria.Masterdata.Branch;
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
    public class CoveragePlanUpdatedEventHandler : LocalEventHandlerBase<CoveragePlanUpdatedEventHandler, CoveragePlanUpdatedEto>
    {
        private CoveragePlanManager _coveragePlanManager => LazyServiceProvider.LazyGetRequiredService<CoveragePlanManager>();

        private CoveragePlanServiceManager _coveragePlanServiceManager => LazyServiceProvider.LazyGetRequiredService<CoveragePlanServiceManager>();

        private BranchManager _branchManager => LazyServiceProvider.LazyGetRequiredService<BranchManager>();
        
        private IDistributedEventBus _distributedEventBus => LazyServiceProvider.LazyGetRequiredService<IDistributedEventBus>();

        [UnitOfWork]
        public override async Task ProcessEventAsync(CoveragePlanUpdatedEto eventData, string tenantName)
        {
            // The event carries only the plan id, so the plan is read again here to get its
            // current values.
            var coveragePlanResult = await _coveragePlanManager.GetAsync(eventData.CoveragePlanId);

            if (coveragePlanResult.IsFailed)
                Logger.LogCritical("Error {error} {service}", coveragePlanResult.Errors, nameof(CoveragePlanUpdatedEventHandler));

            if (coveragePlanResult.IsSuccess)
            {
                // The loaded plan is mapped to the create-args form, which is the shape that the
                // service manager's value-object update accepts.
                var coveragePlanValueObject = CoveragePlanMapper.ToCreateCoveragePlanValueObjectArgs(coveragePlanResult.Value);
                var updateResult = await _coveragePlanServiceManager.UpdateCoveragePlanValueObjectAsync(coveragePlanValueObject);

                if (updateResult.IsSuccess)
                {
                    Logger.LogInformation("Coverage Plan Services Coverage Plan Value Object Updated {service}", nameof(CoveragePlanUpdatedEventHandler));
                }
            }

            if (coveragePlanResult.IsSuccess)
            {
                // This runs even if the service snapshot update above failed, and it passes the
                // plan id with the reloaded code and name to the branch manager.
                var updateBranchResult = await _branchManager.UpdateBranchDefaultCoveragePlanAsync(eventData.CoveragePlanId, coveragePlanResult.Value.Code, coveragePlanResult.Value.Name);
                if (updateBranchResult.IsSuccess)
                {
                    Logger.LogInformation("Branch Default Coverage Plan Updated {service}", nameof(CoveragePlanUpdatedEventHandler));
                }
            }

            await _distributedEventBus.PublishAsync(
                new CoveragePlanChangedDistributedEto
                {
                    TenantId = eventData.TenantId,
                    CoveragePlanId = eventData.CoveragePlanId,
                });
        }

        protected override Dictionary<string, string> GetScopeInformation(CoveragePlanUpdatedEto eventData)
        {
            var scopeInformation = base.GetScopeInformation(eventData);
            scopeInformation.Add("TenantId", eventData.TenantId.ToString());
            return scopeInformation;
        }
    }
}
