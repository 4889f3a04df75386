using FluentResults;
using Melteria.Masterdata.Args;
using Melteria.Masterdata.Args.Classification;
using Melteria.Masterdata.LocalEventArgs;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Local;
using Volo.Abp.MultiTenancy;

namespace Melteria.Masterdata.Classification;

public class ClassificationEntity : CodeNameEntity
{
    private ClassificationEntity()
    {
    }

    private ClassificationEntity(CreateClassificationArgs args) : base(args.Id, args)
    {
    }

    public static ClassificationEntity Create(CreateClassificationArgs args) => new(args);
}

public class ClassificationManager(IRepository<ClassificationEntity, Guid> repository, ILocalEventBus localEventBus, ICurrentTenant currentTenant)
    : CodeNameManager<ClassificationEntity>(repository)
{
    public override async Task<Result<ClassificationEntity>> UpdateAsync(ClassificationEntity classification, CodeNameArgs args)
    {
        var result = await base.UpdateAsync(classification, args);
        await localEventBus.PublishAsync(new ClassificationUpdatedLocalEto(currentTenant.Id, classification.Id, classification.Code, classification.Name));
        return result;
    }
}
