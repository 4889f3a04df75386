/*
 * Turns a local branch-deleted event into a distributed one. It carries only the tenant id, the
 * branch id and the current user. It does not look the branch up, since the event already holds
 * the id. Like the created handler, it publishes with ABP's onUnitOfWorkComplete and useOutbox
 * flags set and adds tenant and branch ids to the base scope information.
 */
using Melteria.Masterdata.Common;
using Melteria.Masterdata.LocalEventArgs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Users;

namespace Melteria.Masterdata.Branch.EventHandler
{
    public class BranchDeletedEventHandler : LocalEventHandlerBase<BranchDeletedEventHandler, BranchDeletedLocalEto>
    {
        private IDistributedEventBus _distributedEventBus => LazyServiceProvider.LazyGetRequiredService<IDistributedEventBus>();
        private ICurrentUser _currentUser => LazyServiceProvider.LazyGetRequiredService<ICurrentUser>();

        public override async Task ProcessEventAsync(BranchDeletedLocalEto eventData, string tenantName)
        {
            await _distributedEventBus.PublishAsync(
            new BranchDeletedEto()
            {
                TenantId = eventData.TenantId,
                Id = eventData.BranchId,
                CurrentUser = new CurrentUserEto(_currentUser.Id, _currentUser.UserName),
            },
            true, true);
        }

        protected override Dictionary<string, string> GetScopeInformation(BranchDeletedLocalEto eventData)
        {
            var scopeInformation = base.GetScopeInformation(eventData);
            // These keys are added with Dictionary.Add, which throws if the base scope already
            // holds either key.
            scopeInformation.Add("TenantId", eventData.TenantId.ToString());
            scopeInformation.Add("BranchId", eventData.BranchId.ToString());
            return scopeInformation;
        }
    }
}
