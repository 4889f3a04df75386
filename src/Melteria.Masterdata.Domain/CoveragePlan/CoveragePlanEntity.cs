using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Melteria.Masterdata.CoveragePlan;

public class CoveragePlanEntity : AggregateRoot<Guid>
{
    public string Code { get; private set; }
    public string Name { get; private set; }
    public CoveragePlanInsuranceProviderValueObject InsuranceProvider { get; private set; }

    private CoveragePlanEntity()
    {
    }
}

public record CoveragePlanInsuranceProviderValueObject(Guid InsuranceProviderId);

public class CoveragePlanManager(IRepository<CoveragePlanEntity, Guid> repository) : MasterdataManager<CoveragePlanEntity>(repository);
