using Melteria.Masterdata.Args.ServiceGroup;
using Volo.Abp.Domain.Repositories;

namespace Melteria.Masterdata.ServiceGroup;

public class ServiceGroupEntity : CodeNameEntity
{
    private ServiceGroupEntity()
    {
    }

    private ServiceGroupEntity(CreateServiceGroupArgs args) : base(args.Id, args)
    {
    }

    public static ServiceGroupEntity Create(CreateServiceGroupArgs args) => new(args);
}

public class ServiceGroupManager(IRepository<ServiceGroupEntity, Guid> repository) : CodeNameManager<ServiceGroupEntity>(repository);
