/*
 * Queries and changes services through the EntityManager base, publishing a local event after each
 * single update or delete. Bulk paths use UpdateAllAsync to refresh the body part or
 * classification data copied into services, and UpsertAllAsync to save a batch. The bulk paths
 * publish no events here.
 */
using FluentResults;
using Melteria.Masterdata.Args.Service;
using Melteria.Masterdata.LocalEventArgs;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Local;
using Volo.Abp.MultiTenancy;

namespace Melteria.Masterdata.Service;

public class ServiceManager(IRepository<ServiceEntity, Guid> repository, ILocalEventBus localEventBus, ICurrentTenant currentTenant)
    : EntityManager<ServiceEntity, UpdateServiceArgs>(repository)
{
    /// <summary>
    /// Chains one WhereIf per optional criterion; a criterion applies only when set, and all
    /// applied criteria must hold together.
    /// </summary>
    public async Task<Result<IQueryable<ServiceEntity>>> CreateFilteredQuery(ServiceCreateFilteredQueryArgs args)
    {
        // Text criteria are substring matches and DefaultProcudureTimeFrom and
        // DefaultProcudureTimeTo are inclusive, so From 10 and To 30 keep services with times 10
        // through 30. Ids applies only when it has at least one element.
        var query = (await Repository.GetQueryableAsync())
            .WhereIf(!string.IsNullOrWhiteSpace(args.Code), s => s.Code.Contains(args.Code))
            .WhereIf(!string.IsNullOrWhiteSpace(args.HISCode), s => s.HISCode.Contains(args.HISCode))
            .WhereIf(!string.IsNullOrWhiteSpace(args.Name), s => s.Name.Contains(args.Name))
            .WhereIf(!string.IsNullOrWhiteSpace(args.SecondaryLanguageName), s => s.SecondaryLanguageName.Contains(args.SecondaryLanguageName))
            .WhereIf(!string.IsNullOrWhiteSpace(args.Description), s => s.Description.Contains(args.Description))
            .WhereIf(args.IsActive.HasValue, s => s.IsActive == args.IsActive)
            .WhereIf(args.ExamGender.HasValue, s => s.ExamGender == args.ExamGender)
            .WhereIf(args.CheckAfter.HasValue, s => s.CheckAfter == args.CheckAfter)
            .WhereIf(args.DefaultProcudureTimeFrom.HasValue, s => s.DefaultProcudureTime >= args.DefaultProcudureTimeFrom)
            .WhereIf(args.DefaultProcudureTimeTo.HasValue, s => s.DefaultProcudureTime <= args.DefaultProcudureTimeTo)
            .WhereIf(args.ReportCount.HasValue, s => s.ReportCount == args.ReportCount)
            .WhereIf(args.RequiredPerformaingPhyscian.HasValue, s => s.RequiredPerformaingPhyscian == args.RequiredPerformaingPhyscian)
            .WhereIf(args.ClassificationId.HasValue, s => s.Classification.ClassificationId == args.ClassificationId)
            .WhereIf(args.ServiceType.HasValue, s => s.ServiceType == args.ServiceType)
            .WhereIf(args.ServiceGroupId.HasValue, s => s.ServiceGroup.ServiceGroupId == args.ServiceGroupId)
            .WhereIf(args.Taxable.HasValue, s => s.Taxable == args.Taxable)
            .WhereIf(args.Discountable.HasValue, s => s.Discountable == args.Discountable)
            .WhereIf(args.PreAuthorization.HasValue, s => s.PreAuthorization == args.PreAuthorization)
            .WhereIf(args.Refundable.HasValue, s => s.Refundable == args.Refundable)
            .WhereIf(args.Ids is { Count: > 0 }, s => args.Ids.Contains(s.Id));
        // Returns the deferred query, so the filters run when the caller enumerates it.
        return Result.Ok(query);
    }

    public override async Task<Result<ServiceEntity>> UpdateAsync(ServiceEntity service, UpdateServiceArgs args)
    {
        var result = await base.UpdateAsync(service, args);
        // Sent after the base update returns; the result is passed back unchanged.
        await localEventBus.PublishAsync(new ServiceUpdatedLocalEto(currentTenant.Id, service.Id));
        return result;
    }

    public override async Task<Result> DeleteAsync(Guid id)
    {
        var result = await base.DeleteAsync(id);
        // Uses the id argument, since the deleted entity is not loaded here.
        await localEventBus.PublishAsync(new ServiceDeletedLocalEto(currentTenant.Id, id));
        return result;
    }

    /// <summary>
    /// Passes the list straight to UpsertAllAsync, with no event per service.
    /// </summary>
    public Task<Result> UpdateManyServicesAsync(List<ServiceEntity> services) => UpsertAllAsync(services);

    /// <summary>
    /// Selects services whose BodyParts hold the body part id, then SetBodyPart swaps only that
    /// entry's code and name.
    /// </summary>
    public Task<Result> UpdateServiceBodyPartAsync(Guid bodyPartId, string bodyPartCode, string bodyPartName)
        => UpdateAllAsync(s => s.BodyParts.Any(b => b.BodyPartId == bodyPartId), s => s.SetBodyPart(bodyPartId, bodyPartCode, bodyPartName));

    /// <summary>
    /// Selects services by classification id and replaces their classification with the new code
    /// and name.
    /// </summary>
    public Task<Result> UpdateServiceClassificationAsync(Guid classificationId, string classificationCode, string classificationName)
        => UpdateAllAsync(s => s.Classification.ClassificationId == classificationId, s => s.SetClassification(classificationId, classificationCode, classificationName));
}
