/*
 * Keeps a per-tenant local copy of users in step with user events that come from elsewhere.
 * Creation and update events switch to the event's tenant and hand the work to the base
 * synchronizer, which uses the two mapping overrides here. Once that work is done, a local event
 * is queued to fire only after the current unit of work completes. A deletion event only marks the
 * local user inactive and leaves the row in place. The handler for the local creation event
 * reloads the saved user, looks up its creator if there is one, and appends a log entry.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Melteria.Masterdata.BodyPart;
using Melteria.Masterdata.Enums;
using Melteria.Masterdata.LocalEventArgs;
using Microsoft.Extensions.Logging;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Events.Distributed;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus;
using Volo.Abp.EventBus.Local;
using Volo.Abp.MultiTenancy;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Uow;

namespace Melteria.Masterdata.EventHandlers;

/// <summary>
/// LocalUserSynchronizer
/// </summary>
/// <param name="objectMapper"></param>
/// <param name="repository"></param>
/// <param name="localEventBus"></param>
/// <param name="currentTenant"></param>
/// <param name="logger"></param>
public class LocalUserSynchronizer(
    IObjectMapper objectMapper, 
    IRepository<LocalUserEntity, Guid> repository, 
    ILocalEventBus localEventBus, 
    ICurrentTenant currentTenant, 
    ILogger<LocalUserSynchronizer> logger) : EntitySynchronizer<LocalUserEntity, Guid, LocalUserEto>(objectMapper, repository)
{
    /// <summary>
    /// These are copied from the primary-constructor parameters for use by the handlers, while the
    /// repository is reached through the Repository property that the base class holds.
    /// </summary>
    private readonly ILocalEventBus LocalEventBus = localEventBus;
    private readonly ICurrentTenant CurrentTenant = currentTenant;
    private readonly ILogger<LocalUserSynchronizer> Logger = logger;

    /// <summary>
    /// MapToEntityAsync
    /// </summary>
    /// <param name="eto"></param>
    /// <returns></returns>
    protected override Task<LocalUserEntity> MapToEntityAsync(LocalUserEto eto)
    {
        // The entity takes the event's Id, so the local copy shares its key with the source user
        // and later update or delete events can find it.
        var entity = new LocalUserEntity(eto.Id)
        {
            Email = eto.Email,
            Name = eto.Name,
            Surname = eto.Surname,
            IsActive = eto.IsActive,
            PhoneNumber = eto.PhoneNumber,
            UserName = eto.UserName,
            TenantId = eto.TenantId
        };
        entity.CreatorId = eto.CreatorId;
        entity.EntityVersion = eto.EntityVersion;
        entity.LastModifierId = eto.LastModifierId;
        // ToArray stores a new array on the entity rather than the event's own sequence.
        entity.Roles = eto.Roles.ToArray();
        entity.ExtensionNumber = eto.ExtensionNumber;

        return Task.FromResult(entity);
    }
    /// <summary>
    /// MapToEntityAsync
    /// </summary>
    /// <param name="eto"></param>
    /// <param name="localEntity"></param>
    /// <returns></returns>
    protected override Task MapToEntityAsync(LocalUserEto eto, LocalUserEntity localEntity)
    {
        // This sets the same fields as the creation mapping, apart from the Id, which the existing
        // entity keeps.
        localEntity.Email = eto.Email;
        localEntity.Name = eto.Name;
        localEntity.Surname = eto.Surname;
        localEntity.IsActive = eto.IsActive;
        localEntity.PhoneNumber = eto.PhoneNumber;
        localEntity.UserName = eto.UserName;
        localEntity.TenantId = eto.TenantId;
        localEntity.CreatorId = eto.CreatorId;
        localEntity.EntityVersion = eto.EntityVersion;
        localEntity.LastModifierId = eto.LastModifierId;
        localEntity.Roles = eto.Roles.ToArray();
        localEntity.ExtensionNumber = eto.ExtensionNumber;

        return Task.CompletedTask;
    }
    /// <summary>
    /// HandleEventAsync
    /// </summary>
    /// <param name="eventData"></param>
    /// <returns></returns>
    public async override Task HandleEventAsync(EntityCreatedEto<LocalUserEto> eventData)
    {
        // The tenant switch covers both the base repository work and the published event, and the
        // previous tenant comes back when the scope is disposed.
        using (CurrentTenant.Change(eventData.Entity.TenantId))
        {
            await base.HandleEventAsync(eventData);

            var localEventData = new LocalUserCreated
            {
                TenantId = eventData.Entity.TenantId,
                LocalUserId = eventData.Entity.Id,
                CreatorId = eventData.Entity.CreatorId
            };

            // With onUnitOfWorkComplete set to true, the event is dispatched only after the
            // current unit of work completes, so its handler can read the user that was just
            // saved.
            await LocalEventBus.PublishAsync(localEventData, onUnitOfWorkComplete: true);
            Logger.LogInformation("LocalUserCreated local event published with data {localEventData}", localEventData);
        }
    }
    /// <summary>
    /// HandleEventAsync
    /// </summary>
    /// <param name="eventData"></param>
    /// <returns></returns>
    public async override Task HandleEventAsync(EntityUpdatedEto<LocalUserEto> eventData)
    {
        using (CurrentTenant.Change(eventData.Entity.TenantId))
        {
            await base.HandleEventAsync(eventData);

            var localEventData = new LocalUserUpdated
            {
                TenantId = eventData.Entity.TenantId,
                LocalUserId = eventData.Entity.Id,
                LastModifierId = eventData.Entity.LastModifierId
            };

            // This is deferred in the same way as the creation event, and it carries the last
            // modifier instead of the creator.
            await LocalEventBus.PublishAsync(localEventData, onUnitOfWorkComplete: true);
            Logger.LogInformation("LocalUserUpdated local event published with data {localEventData}", localEventData);
        }

    }
    /// <summary>
    /// HandleEventAsync
    /// </summary>
    /// <param name="eventData"></param>
    /// <returns></returns>
    public async override Task HandleEventAsync(EntityDeletedEto<LocalUserEto> eventData)
    {
        using (CurrentTenant.Change(eventData.Entity.TenantId))
        {
            // A deletion keeps the local record and only deactivates it.
            await DeactivateAsync(eventData.Entity.Id);
        }
    }
    /// <summary>
    /// DeactivateAsync
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    [UnitOfWork]
    protected async virtual Task DeactivateAsync(Guid id)
    {
        var localUser = await Repository.FindAsync(id);

        // If the user is not found or is already inactive, the method returns without writing
        // anything. Repeated delete events are therefore harmless.
        if (localUser == null || localUser.IsActive == false)
        {
            return;
        }

        localUser.IsActive = false;
        await Repository.UpdateAsync(localUser);
    }
}

/// <summary>
/// LocalUserCreatedLocalEventHandler
/// </summary>
public class LocalUserCreatedLocalEventHandler : ILocalEventHandler<LocalUserCreated>, ITransientDependency
{
    private IRepository<LocalUserEntity, Guid> Repository;
    private readonly ICurrentTenant CurrentTenant;
    /// <summary>
    /// LocalUserCreatedLocalEventHandler
    /// </summary>
    /// <param name="currentTenant"></param>
    /// <param name="repository"></param>
    public LocalUserCreatedLocalEventHandler(ICurrentTenant currentTenant, IRepository<LocalUserEntity, Guid> repository)
    {
        CurrentTenant = currentTenant;
        Repository = repository;
    }
    /// <summary>
    /// HandleEventAsync
    /// </summary>
    /// <param name="eventData"></param>
    /// <returns></returns>
    [UnitOfWork]
    public virtual async Task HandleEventAsync(LocalUserCreated eventData)
    {
        // It's important to change the tenant before querying
        using (CurrentTenant.Change(eventData.TenantId))
        {
            // GetAsync fails when no user has this id, unlike the FindAsync lookup used for
            // deactivation.
            var user = await Repository.GetAsync(eventData.LocalUserId);
            // This blank entity is the fallback creator. When no creator is loaded, its UserName
            // is probably null, so the ?? below writes an empty string into the log.
            var creator = new LocalUserEntity();

            // Checking with AnyAsync first means a creator id that matches no local user is not
            // passed to GetAsync. For example, a null or unknown CreatorId leaves the blank
            // creator in place.
            if (eventData.CreatorId.HasValue && await Repository.AnyAsync(u => u.Id == eventData.CreatorId))
            {
                creator = await Repository.GetAsync(eventData.CreatorId.Value);
            }
            // The log entry takes a snapshot of the user's current profile fields, tagged
            // UserProfile and stamped in UTC. No explicit update call follows, so storing the
            // entry depends on the unit of work declared on this method.
            user.AddLog(LocalUserLog.Create(user.Id, user.UserName, user.Name, user.Surname,
                user.Email, user.PhoneNumber, user.IsActive, eventData.CreatorId, creator?.UserName ?? string.Empty, LocalUserActionType.UserProfile, string.Empty, DateTime.UtcNow));
        }
    }
}
