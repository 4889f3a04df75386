/*
 * Service types are plain lookups: a fieldless entity built through the inherited Create helper,
 * with every manager operation inherited from LookupManager.
 */
using Melteria.Masterdata.Args.ServiceType;
using Volo.Abp.Domain.Repositories;

namespace Melteria.Masterdata.ServiceType;

public class ServiceTypeEntity : LookupEntity
{
    private ServiceTypeEntity()
    {
    }

    public static ServiceTypeEntity Create(CreateServiceTypeArgs args) => Create(new ServiceTypeEntity(), args);
}

public class ServiceTypeManager(IRepository<ServiceTypeEntity, Guid> repository) : LookupManager<ServiceTypeEntity>(repository);
