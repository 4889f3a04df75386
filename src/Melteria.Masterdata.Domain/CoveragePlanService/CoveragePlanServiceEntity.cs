using FluentResults;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Melteria.Masterdata.CoveragePlanService;

public class CoveragePlanServiceEntity : AggregateRoot<Guid>
{
    public CoveragePlanValueObject CoveragePlan { get; private set; }
    public CoveragePlanServiceValueObject Service { get; private set; }

    private CoveragePlanServiceEntity()
    {
    }
}

public record CoveragePlanValueObject(Guid Id);

public record CoveragePlanServiceValueObject(Guid Id);

public class CoveragePlanServiceManager(IRepository<CoveragePlanServiceEntity, Guid> repository) : MasterdataManager<CoveragePlanServiceEntity>(repository)
{
    public async Task<Result<List<Guid>>> GetCoveragePlanIdsByServiceIdAsync(Guid serviceId)
        => Result.Ok(await (await Repository.GetQueryableAsync()).Where(x => x.Service.Id == serviceId).Select(x => x.CoveragePlan.Id).Distinct().ToListAsync());
}
