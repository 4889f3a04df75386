/*
 * Reacts to a local branch-created event by loading the stored branch and republishing its main
 * fields as a distributed event for other services. The event carries the tenant id from the local
 * event and the id and name of the current user. The two true arguments are ABP's
 * onUnitOfWorkComplete and useOutbox flags, so sending waits until the unit of work completes and
 * goes through the outbox. GetScopeInformation adds tenant and branch ids to the base scope
 * dictionary.
 */
using Melteria.Masterdata.Common;
using Melteria.Masterdata.LocalEventArgs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Users;

namespace Melteria.Masterdata.Branch.EventHandler
{
    public class BranchCreatedEventHandler : LocalEventHandlerBase<BranchCreatedEventHandler, BranchCreatedLocalEto>
    {
        private IDistributedEventBus _distributedEventBus => LazyServiceProvider.LazyGetRequiredService<IDistributedEventBus>();
        private BranchManager _branchManager => LazyServiceProvider.LazyGetRequiredService<BranchManager>();
        private ICurrentUser _currentUser => LazyServiceProvider.LazyGetRequiredService<ICurrentUser>();

        public override async Task ProcessEventAsync(BranchCreatedLocalEto eventData, string tenantName)
        {
            // The branch is read when the event is handled, so the published values are the stored
            // state at that moment rather than a copy taken when the event was raised.
            var branch = (await _branchManager.GetAsync(eventData.BranchId)).Value;

            await _distributedEventBus.PublishAsync(
            new BranchCreatedEto()
            {
                TenantId = eventData.TenantId,
                Address = branch.Address,
                Code = branch.Code,
                Description = branch.Description,
                Id = branch.Id,
                IntegrationCode = branch.IntegrationCode,
                IsActive = branch.IsActive,
                Name = branch.Name,
                PacsRouterAEtitle = branch.PacsRouterAEtitle,
                PacsRouterLocalIP = branch.PacsRouterLocalIPs.Select(x => x.PacsRouterLocalIP).ToList(),
                PacsRouterRealIP = branch.PacsRouterRealIPs.Select(x => x.PacsRouterRealIP).ToList(),
                SecondaryLanguageName = branch.SecondaryLanguageName,
                CurrentUser = new CurrentUserEto(_currentUser.Id, _currentUser.UserName),
            },
            true, true);
        }

        protected override Dictionary<string, string> GetScopeInformation(BranchCreatedLocalEto eventData)
        {
            var scopeInformation = base.GetScopeInformation(eventData);
            // Dictionary.Add throws on a duplicate key, so the base scope must not already contain
            // "TenantId" or "BranchId".
            scopeInformation.Add("TenantId", eventData.TenantId.ToString());
            scopeInformation.Add("BranchId", eventData.BranchId.ToString());
            return scopeInformation;
        }
    }
}
