/*
 * Reacts to a local branch-updated event by reloading the branch and refreshing the copies of its
 * code and name held by rooms, coverage plans and modalities. It then publishes a distributed
 * BranchUpdatedEto built from the reloaded branch and the current user. All of these steps run
 * inside one ABP unit of work. A failed modality update is logged and does not stop the publish.
 * The scope override adds tenant and branch ids to the base scope information.
 */
using Melteria.Masterdata.Args.Modality;
using Melteria.Masterdata.Args.Shared;
using Melteria.Masterdata.Branch;
using Melteria.Masterdata.Common;
using Melteria.Masterdata.CoveragePlan;
using Melteria.Masterdata.LocalEventArgs;
using Melteria.Masterdata.Modality;
using Melteria.Masterdata.Room;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Uow;
using Volo.Abp.Users;

namespace Melteria.Masterdata.Branch.EventHandler
{
    public class BranchUpdatedEventHandler : LocalEventHandlerBase<BranchUpdatedEventHandler, BranchUpdatedLocalEto>
    {
        /// <summary>
        /// Each dependency is resolved through ABP's lazy service provider on first use rather than
        /// through a constructor.
        /// </summary>
        private RoomManager _roomManager => LazyServiceProvider.LazyGetRequiredService<RoomManager>();
        private BranchManager _branchManager => LazyServiceProvider.LazyGetRequiredService<BranchManager>();
        private ModalityManager _modalityManager => LazyServiceProvider.LazyGetRequiredService<ModalityManager>();
        private CoveragePlanManager _coveragePlanManager => LazyServiceProvider.LazyGetRequiredService<CoveragePlanManager>();
        private IDistributedEventBus _distributedEventBus => LazyServiceProvider.LazyGetRequiredService<IDistributedEventBus>();
        private ICurrentUser _currentUser => LazyServiceProvider.LazyGetRequiredService<ICurrentUser>();
        /// <summary>
        /// The UnitOfWork attribute makes ABP run the reload, the three value-object updates and
        /// the publish in a single unit of work.
        /// </summary>
        [UnitOfWork]
        public override async Task ProcessEventAsync(BranchUpdatedLocalEto eventData, string tenantName)
        {
            // The branch is reloaded rather than taken from the event, so rooms, modalities and
            // the published message get its stored values.
            var getBranchResult = await _branchManager.GetAsync(eventData.BranchId);
            var branch = getBranchResult.Value;

            await _roomManager.UpdateRoomBranchAsync(branch!.Id, branch.Code, branch.Name);
            Logger.LogInformation("Room Branch Value Object Updated {service}", nameof(BranchUpdatedEventHandler));

            // Unlike the room and modality updates, this one uses the code and name carried in the
            // event and also passes the event's Active flag.
            await _coveragePlanManager.UpdateCoveragePlanBranchValueObject(eventData.BranchId, eventData.BranchCode, eventData.BranchName, eventData.Active);
            Logger.LogInformation("Coverage Plan Branch Value Object Updated {service}", nameof(BranchUpdatedEventHandler));

            var modalityValueObejctArgs = new ModalityValueObjectArgs()
            {
                Id = eventData.BranchId,
                Code = branch.Code,
                Name = branch.Name
            };
            var updateModalityBranchValueResult = await _modalityManager.UpdateBranchValueObjectAsync(modalityValueObejctArgs);
            // A failed modality update is only logged at critical level; the handler continues and
            // still publishes the distributed event.
            if (updateModalityBranchValueResult.IsFailed)
            {
                Logger.LogCritical("Unable to Update Modality Branch Services, The Following Errors were Detected: {errors}, Service: {service}, Handler: {handler}",
                    updateModalityBranchValueResult.Errors, nameof(BranchUpdatedEventHandler), nameof(HandleEventAsync));
            }
            Logger.LogInformation("Modality Branch Value Object Updated {service}", nameof(BranchUpdatedEventHandler));

            // The PACS router IP collections are flattened to lists of their address strings, and
            // CurrentUser records the id and user name from the current context.
            await _distributedEventBus.PublishAsync(new BranchUpdatedEto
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

                CurrentUser = new CurrentUserEto(
            _currentUser.Id,
           _currentUser.UserName!),
            });
        }

        protected override Dictionary<string, string> GetScopeInformation(BranchUpdatedLocalEto eventData)
        {
            // Tenant and branch ids are added as strings to the entries the base method returns.
            var scopeInformation = base.GetScopeInformation(eventData);
            scopeInformation.Add("TenantId", eventData.TenantId.ToString());
            scopeInformation.Add("BranchId", eventData.BranchId.ToString());
            return scopeInformation;
        }
    }

}
