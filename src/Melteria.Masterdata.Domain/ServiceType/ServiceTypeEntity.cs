using Melteria.Masterdata.Args.ServiceType;
using Volo.Abp.Domain.Repositories;

namespace Melteria.Masterdata.ServiceType;

public class ServiceTypeEntity : CodeNameEntity
{
    private ServiceTypeEntity()
    {
    }

    private ServiceTypeEntity(CreateServiceTypeArgs args) : base(args.Id, args)
    {
    }

    public static ServiceTypeEntity Create(CreateServiceTypeArgs args) => new(args);
}

public class ServiceTypeManager(IRepository<ServiceTypeEntity, Guid> repository) : CodeNameManager<ServiceTypeEntity>(repository);
