/*
 * Modality operations on top of the shared entity manager: a filtered query, lookup by exact name,
 * questioner removal and file-id lookup, and bulk refreshes of the embedded room and branch
 * copies. Update and delete each publish a local event with the tenant and modality id after the
 * base call.
 */
using FluentResults;
using Melteria.Masterdata.Args.Modality;
using Melteria.Masterdata.LocalEventArgs;
using Melteria.Masterdata.Localization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Local;
using Volo.Abp.MultiTenancy;

namespace Melteria.Masterdata.Modality;

public class ModalityManager(IRepository<ModalityEntity, Guid> repository, ILocalEventBus localEventBus, ICurrentTenant currentTenant,
    IStringLocalizer<MasterdataResource> localizer) : EntityManager<ModalityEntity, UpdateModalityArgs>(repository)
{
    /// <summary>
    /// Room is null-checked before RoomId is read because Update can clear it, and the Ids
    /// condition applies only to a non-empty list, so two ids keep at most two modalities.
    /// </summary>
    public async Task<Result<IQueryable<ModalityEntity>>> CreateFilteredQuery(ModalityCreateFilteredQueryArgs args)
        => Result.Ok((await Repository.GetQueryableAsync())
            .WhereIf(!string.IsNullOrWhiteSpace(args.Code), m => m.Code.Contains(args.Code))
            .WhereIf(!string.IsNullOrWhiteSpace(args.Name), m => m.Name.Contains(args.Name))
            .WhereIf(!string.IsNullOrWhiteSpace(args.CommonName), m => m.CommonName.Contains(args.CommonName))
            .WhereIf(args.ModalityGroupId.HasValue, m => m.Group.ModalityGroupId == args.ModalityGroupId)
            .WhereIf(args.IsActive.HasValue, m => m.IsActive == args.IsActive)
            .WhereIf(args.BranchId.HasValue, m => m.Branch.BranchId == args.BranchId)
            .WhereIf(args.RoomNumber.HasValue, m => m.RoomNumber == args.RoomNumber)
            .WhereIf(args.RoomId.HasValue, m => m.Room != null && m.Room.RoomId == args.RoomId)
            .WhereIf(args.Ids is { Count: > 0 }, m => args.Ids.Contains(m.Id)));

    public override async Task<Result<ModalityEntity>> UpdateAsync(ModalityEntity modality, UpdateModalityArgs args)
    {
        var result = await base.UpdateAsync(modality, args);
        // Published after the base update; the event carries only the tenant and modality ids.
        await localEventBus.PublishAsync(new ModalityUpdatedLocalEto(currentTenant.Id, modality.Id));
        return result;
    }

    public override async Task<Result> DeleteAsync(Guid id)
    {
        var result = await base.DeleteAsync(id);
        // The id comes from the argument, so the event is sent without loading the modality.
        await localEventBus.PublishAsync(new ModalityDeletedLocalEto(currentTenant.Id, id));
        return result;
    }

    public async Task<Result<ModalityEntity>> GetModalityByNameAsync(string name)
    {
        // Exact name match, first hit only; no match fails with a localized error whose arguments
        // name the entity and the field.
        var modality = await (await Repository.GetQueryableAsync()).FirstOrDefaultAsync(m => m.Name == name);
        return modality == null
            ? Result.Fail<ModalityEntity>(localizer["ErrorCode:Masterdata:411", "ModalityEntity", "ModalityName"])
            : Result.Ok(modality);
    }

    public async Task<bool> RemoveModalityQuestionerValueObjectAsync(Guid id)
    {
        // FindAsync returns null for an unknown id, and this method reports that as false instead
        // of throwing.
        var modality = await Repository.FindAsync(id);
        if (modality == null)
        {
            return false;
        }
        modality.RemoveQuestioner();
        await Repository.UpdateAsync(modality);
        return true;
    }

    /// <summary>
    /// Unknown ids and modalities without a questioner add nothing, so the result may be shorter
    /// than the input.
    /// </summary>
    public async Task<List<Guid>> GetQuestionerFileIdsAsync(List<Guid> ids)
        => await (await Repository.GetQueryableAsync())
            .Where(m => ids.Contains(m.Id) && m.modalityQuestionerValueObject != null)
            .Select(m => m.modalityQuestionerValueObject.FileId)
            .ToListAsync();

    /// <summary>
    /// Rewrites the room copy on every modality that points at that room; modalities without a room
    /// are skipped.
    /// </summary>
    public Task<Result> UpdateRoomValueObjectAsync(ModalityValueObjectArgs args)
        => UpdateAllAsync(m => m.Room != null && m.Room.RoomId == args.Id, m => m.SetRoom(args));

    /// <summary>
    /// Same refresh for branch copies, matched by BranchId.
    /// </summary>
    public Task<Result> UpdateBranchValueObjectAsync(ModalityValueObjectArgs args)
        => UpdateAllAsync(m => m.Branch.BranchId == args.Id, m => m.SetBranch(args));
}
