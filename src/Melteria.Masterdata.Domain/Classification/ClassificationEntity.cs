/*
 * Classification lookup entity plus a manager that, after each update, publishes the
 * classification's id, code and name with the current tenant id.
 */
using FluentResults;
using Melteria.Masterdata.Args.Shared;
using Melteria.Masterdata.Args.Classification;
using Melteria.Masterdata.LocalEventArgs;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Local;
using Volo.Abp.MultiTenancy;

namespace Melteria.Masterdata.Classification;

public class ClassificationEntity : LookupEntity
{
    private ClassificationEntity()
    {
    }

    public static ClassificationEntity Create(CreateClassificationArgs args) => Create(new ClassificationEntity(), args);
}

public class ClassificationManager(IRepository<ClassificationEntity, Guid> repository, ILocalEventBus localEventBus, ICurrentTenant currentTenant)
    : LookupManager<ClassificationEntity>(repository)
{
    /// <summary>
    /// The base update runs first, so the message carries post-update values and goes out whatever
    /// Result the base returned.
    /// </summary>
    public override async Task<Result<ClassificationEntity>> UpdateAsync(ClassificationEntity classification, UpdateLookupArgs args)
    {
        var result = await base.UpdateAsync(classification, args);
        await localEventBus.PublishAsync(new ClassificationUpdatedLocalEto(currentTenant.Id, classification.Id, classification.Code, classification.Name));
        return result;
    }
}
