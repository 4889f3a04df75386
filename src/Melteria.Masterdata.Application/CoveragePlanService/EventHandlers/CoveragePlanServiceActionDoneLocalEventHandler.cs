/*
 * Reacts to a local event raised after an action on a coverage plan service by appending an audit
 * log entry to the owning coverage plan. The handler loads the plan through CoveragePlanManager
 * and combines its code and name with the service and change details carried by the event. It then
 * passes the entry back to the manager. A failed add is logged rather than thrown, and the logging
 * scope is extended with the tenant and plan ids.
 */
using Melteria.Masterdata.CoveragePlan;
using Melteria.Masterdata.CoveragePlanService;
using Melteria.Masterdata.LocalEventArgs.CoveragePlanService;
using Melteria.Masterdata.Localization;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp.EventBus;

namespace Melteria.Masterdata.CoveragePlanService.EventHandlers
{
    public class CoveragePlanServiceActionDoneLocalEventHandler : LocalEventHandlerBase<CoveragePlanServiceActionDoneLocalEventHandler, CoveragePlanServiceActionDoneEto>
    {
        /// <summary>
        /// Resolved lazily on first access through the base class's LazyServiceProvider rather than
        /// through constructor injection.
        /// </summary>
        private IStringLocalizer<MasterdataResource> _localizer => LazyServiceProvider.LazyGetRequiredService<IStringLocalizer<MasterdataResource>>();
        private CoveragePlanManager _coveragePlanManager => LazyServiceProvider.LazyGetRequiredService<CoveragePlanManager>();

        public override async Task ProcessEventAsync(CoveragePlanServiceActionDoneEto eventData, string tenantName)
        {
            // The plan's code and name are read from the current stored plan, while the service
            // fields come from the event payload.
            var coveragePlan = (await _coveragePlanManager.GetAsync(eventData.CoveragePlanId)).Value;

            var log = CoveragePlanLogValueObject.Create(new()
            {
                LogType = Masterdata.Enums.LogTypeEnum.CoveragePlanService,
                CreationTime = DateTime.UtcNow,
                CreatorId = eventData.CreatorId,
                CreatorName = eventData.CreatorName,
                CoveragePlanId = coveragePlan.Id,
                CoveragePlanCode = coveragePlan.Code,
                CoveragePlanName = coveragePlan.Name,
                Action = eventData.Action,
                ChangedValue = eventData.ChangedValue,
                OldValue = eventData.OldValue,
                UpdatedValue = eventData.UpdatedValue,
                ServiceId = eventData.ServiceId,
                ServiceCode = eventData.ServiceCode,
                ServiceHISCode = eventData.ServiceHISCode,
                ServiceName = eventData.ServiceName,
                ActionDescription = _localizer[$"CoveragePlanLogActionEnum:{(byte)eventData.Action}"]
            });

            var result = _coveragePlanManager.AddCoveragePlanLog(coveragePlan, log);
            // A failure here does not throw, so the event still counts as handled, and the only
            // trace is the critical log entry listing the errors.
            if (result.IsFailed)
            {
                Logger.LogCritical("Unable to Add Coverage Plan Log, The Following Errors were Detected: {errors}, Service: {service}, Handler: {handler}", result.Errors, nameof(CoveragePlanServiceActionDoneLocalEventHandler), nameof(HandleEventAsync));
            }
        }

        /// <summary>
        /// Adds the tenant and plan ids to the base scope entries. Dictionary.Add throws on a
        /// duplicate key, so the base method must not already supply these names.
        /// </summary>
        protected override Dictionary<string, string> GetScopeInformation(CoveragePlanServiceActionDoneEto eventData)
        {
            var result = base.GetScopeInformation(eventData);
            result.Add("TenantId", eventData.TenantId.ToString());
            result.Add("CoveragePlanId", eventData.CoveragePlanId.ToString());
            return result;
        }
    }
}
