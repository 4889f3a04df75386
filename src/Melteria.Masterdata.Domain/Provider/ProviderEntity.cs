using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Melteria.Masterdata.Provider;

public class ProviderEntity : AggregateRoot<Guid>
{
    public string Code { get; private set; }
    public string Name { get; private set; }

    private ProviderEntity()
    {
    }
}

public class ProviderManager(IRepository<ProviderEntity, Guid> repository) : MasterdataManager<ProviderEntity>(repository);
