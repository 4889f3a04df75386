/*
 * Body part lookup entities, built through the shared LookupEntity factory, plus a manager that
 * announces each update in-process with the current tenant id.
 */
using FluentResults;
using Melteria.Masterdata.Args.Shared;
using Melteria.Masterdata.Args.BodyPart;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Local;
using Volo.Abp.MultiTenancy;

namespace Melteria.Masterdata.BodyPart;

public class BodyPartEntity : LookupEntity
{
    private BodyPartEntity()
    {
    }

    public static BodyPartEntity Create(CreateBodyPartArgs args) => Create(new BodyPartEntity(), args);
}

public record BodyPartUpdatedLocalEto(Guid? TenantId, Guid BodyPartId, string BodyPartCode, string BodyPartName);

public class BodyPartManager(IRepository<BodyPartEntity, Guid> repository, ILocalEventBus localEventBus, ICurrentTenant currentTenant)
    : LookupManager<BodyPartEntity>(repository)
{
    /// <summary>
    /// Runs the base update first, then publishes Code and Name as they stand afterwards, whatever
    /// Result the base returned; if the base throws, nothing is published.
    /// </summary>
    public override async Task<Result<BodyPartEntity>> UpdateAsync(BodyPartEntity bodyPart, UpdateLookupArgs args)
    {
        var result = await base.UpdateAsync(bodyPart, args);
        await localEventBus.PublishAsync(new BodyPartUpdatedLocalEto(currentTenant.Id, bodyPart.Id, bodyPart.Code, bodyPart.Name));
        return result;
    }
}
