using Melteria.Masterdata.Args.ProviderCategory;
using Volo.Abp.Domain.Repositories;

namespace Melteria.Masterdata.ProviderCategory;

public class ProviderCategoryEntity : CodeNameEntity
{
    private ProviderCategoryEntity()
    {
    }

    private ProviderCategoryEntity(CreateProviderCategoryArgs args) : base(args.Id, args)
    {
    }

    public static ProviderCategoryEntity Create(CreateProviderCategoryArgs args) => new(args);
}

public class ProviderCategoryManager(IRepository<ProviderCategoryEntity, Guid> repository) : CodeNameManager<ProviderCategoryEntity>(repository);
