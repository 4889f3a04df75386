/*
 * Provider category is a plain lookup: its factory feeds a new instance and the args to the shared
 * Create, and its manager is the generic lookup manager.
 */
using Melteria.Masterdata.Args.ProviderCategory;
using Volo.Abp.Domain.Repositories;

namespace Melteria.Masterdata.ProviderCategory;

public class ProviderCategoryEntity : LookupEntity
{
    private ProviderCategoryEntity()
    {
    }

    public static ProviderCategoryEntity Create(CreateProviderCategoryArgs args) => Create(new ProviderCategoryEntity(), args);
}

public class ProviderCategoryManager(IRepository<ProviderCategoryEntity, Guid> repository) : LookupManager<ProviderCategoryEntity>(repository);
