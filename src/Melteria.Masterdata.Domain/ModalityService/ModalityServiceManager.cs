/*
 * Queries and maintains modality-service rows, including bulk removal by modality and bulk refresh
 * of the modality and service snapshots stored in each row.
 */
using FluentResults;
using Melteria.Masterdata.Args.ModalityService;
using Volo.Abp.Domain.Repositories;

namespace Melteria.Masterdata.ModalityService;

public class ModalityServiceManager(IRepository<ModalityServiceEntity, Guid> repository)
    : EntityManager<ModalityServiceEntity, UpdateModalityServiceArgs>(repository)
{
    /// <summary>
    /// Each criterion is applied only when set; the result is Ok even when nothing matches.
    /// </summary>
    public async Task<Result<IQueryable<ModalityServiceEntity>>> CreateFilteredQuery(ModalityServiceCreateFilteredQueryArgs args)
        => Result.Ok((await Repository.GetQueryableAsync())
            .WhereIf(args.ModalityId.HasValue, x => x.Modality.Id == args.ModalityId)
            .WhereIf(args.ServiceIds is { Count: > 0 }, x => args.ServiceIds.Contains(x.Service.Id))
            .WhereIf(args.Active.HasValue, x => x.Active == args.Active));

    public Task<Result> UpdateManyModalityServicesAsync(Guid modalityId, List<ModalityServiceEntity> modalityServices)
        => UpsertAllAsync(modalityServices);

    /// <summary>
    /// Removes every row whose modality snapshot has this id and reports Ok; when there are no such
    /// rows nothing is deleted.
    /// </summary>
    public async Task<Result> DeleteModalityServiceAsync(Guid modalityId)
    {
        await Repository.DeleteManyAsync((await GetAllAsync(x => x.Modality.Id == modalityId)).Value);
        return Result.Ok();
    }

    /// <summary>
    /// Rebuilds the modality snapshot on each row whose snapshot id equals args.Id, so a changed
    /// code, name or weight reaches every linked row.
    /// </summary>
    public Task<Result> UpdateModalityValueObjectAsync(ModalityServiceModalityValueObjectArgs args)
        => UpdateAllAsync(x => x.Modality.Id == args.Id, x => x.SetModality(args));

    public Task<Result> UpdateServiceValueObjectAsync(ModalityServiceValueObjectArgs args)
        => UpdateAllAsync(x => x.Service.Id == args.Id, x => x.SetService(args));
}
