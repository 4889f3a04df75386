/*
 * Service groups are plain lookups: the entity adds no fields, and the manager inherits every
 * operation from LookupManager.
 */
using Melteria.Masterdata.Args.ServiceGroup;
using Volo.Abp.Domain.Repositories;

namespace Melteria.Masterdata.ServiceGroup;

public class ServiceGroupEntity : LookupEntity
{
    private ServiceGroupEntity()
    {
    }

    public static ServiceGroupEntity Create(CreateServiceGroupArgs args) => Create(new ServiceGroupEntity(), args);
}

public class ServiceGroupManager(IRepository<ServiceGroupEntity, Guid> repository) : LookupManager<ServiceGroupEntity>(repository);
