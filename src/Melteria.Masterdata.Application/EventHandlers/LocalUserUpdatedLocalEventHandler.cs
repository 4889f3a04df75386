/*
 * Handles a local-user-updated event by adding an UPDATE audit log entry to the user, then passing
 * the user's current user name to the branch records through BranchManager. The modifier's user
 * name is looked up only when the event names a modifier that exists in the same repository;
 * otherwise the log stores an empty name. The tenant id and the user id are added to the logging
 * scope.
 */
using Melteria.Masterdata.BodyPart;
using Melteria.Masterdata.Branch;
using Melteria.Masterdata.LocalEventArgs;
using Microsoft.Extensions.Logging;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus;

namespace Melteria.Masterdata.EventHandlers;

public class LocalUserUpdatedLocalEventHandler(IRepository<LocalUserEntity, Guid> repository)
    : LocalEventHandlerBase<LocalUserUpdatedLocalEventHandler, Melteria.Masterdata.LocalEventArgs.LocalUserUpdated>
{
    public override async Task ProcessEventAsync(LocalUserUpdated eventData, string tenantName)
    {
        LocalUserEntity user = await repository.GetAsync(eventData.LocalUserId);

        LocalUserEntity lastModifierUser = new();

        // Checking that the modifier exists first avoids a failing GetAsync when the id is not a
        // known local user, and the empty placeholder entity is kept in that case.
        if (eventData.LastModifierId is not null && await repository.AnyAsync(u => u.Id == eventData.LastModifierId))
        {
            lastModifierUser = await repository.GetAsync((Guid)eventData.LastModifierId);
        }

        user.AddLog(LocalUserLog.Create(user.Id, user.UserName, user.Name, user.Surname, user.Email,
            user.PhoneNumber, user.IsActive, eventData.LastModifierId,
            lastModifierUser?.UserName ?? string.Empty, Enums.LocalUserActionType.UPDATE,
            string.Empty, DateTime.UtcNow));

        var updateBranchLocalUserResult =
            await _branchManager.UpdateBranchLocalUserAsync(eventData.LocalUserId, user.UserName);

        if (updateBranchLocalUserResult.IsSuccess)
        {
            Logger.LogInformation("Branch System User Value Object Updated {service}", nameof(LocalUserUpdatedLocalEventHandler));
        }
    }

    private BranchManager _branchManager => LazyServiceProvider.LazyGetRequiredService<BranchManager>();

    protected override Dictionary<string, string> GetScopeInformation(Melteria.Masterdata.LocalEventArgs.LocalUserUpdated eventData)
    {
        var scope = base.GetScopeInformation(eventData);
        scope.Add("TenantId", eventData.TenantId.ToString());
        scope.Add("LocalUserId", eventData.LocalUserId.ToString());

        return scope;
    }
}
