/*
 * Builds filtered room queries and updates rooms through the EntityManager base, publishing a
 * local event after each single-room update. A bulk step rewrites the branch code and name copied
 * into every room of one branch.
 */
using FluentResults;
using Melteria.Masterdata.Args.Room;
using Melteria.Masterdata.LocalEventArgs;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Local;
using Volo.Abp.MultiTenancy;

namespace Melteria.Masterdata.Room;

public interface IRoomRepository : IRepository<RoomEntity, Guid>;

public class RoomManager(IRepository<RoomEntity, Guid> repository, ILocalEventBus localEventBus, ICurrentTenant currentTenant)
    : EntityManager<RoomEntity, UpdateRoomArgs>(repository)
{
    /// <summary>
    /// Each WhereIf applies only when its value is set, so null numbers and blank text leave that
    /// field unfiltered. Text uses substring matching, and TargetCashFrom 100 with TargetCashTo 500
    /// keeps rooms with TargetCash from 100 to 500 inclusive.
    /// </summary>
    public async Task<Result<IQueryable<RoomEntity>>> CreateFilteredQuery(RoomCreateFilteredQueryArgs args)
        => Result.Ok((await Repository.GetQueryableAsync())
            .WhereIf(!string.IsNullOrWhiteSpace(args.Code), r => r.Code.Contains(args.Code))
            .WhereIf(!string.IsNullOrWhiteSpace(args.Name), r => r.Name.Contains(args.Name))
            .WhereIf(!string.IsNullOrWhiteSpace(args.SecondaryLanguageName), r => r.SecondaryLanguageName.Contains(args.SecondaryLanguageName))
            .WhereIf(!string.IsNullOrWhiteSpace(args.Description), r => r.Description.Contains(args.Description))
            .WhereIf(args.IsActive.HasValue, r => r.IsActive == args.IsActive)
            .WhereIf(args.TargetCashFrom.HasValue, r => r.TargetCash >= args.TargetCashFrom)
            .WhereIf(args.TargetCashTo.HasValue, r => r.TargetCash <= args.TargetCashTo)
            .WhereIf(args.TargetContracts.HasValue, r => r.TargetContracts == args.TargetContracts)
            .WhereIf(args.MaxCapcityPerHour.HasValue, r => r.MaxCapcityPerHour == args.MaxCapcityPerHour)
            .WhereIf(args.BranchId.HasValue, r => r.Branch.BranchId == args.BranchId));

    public override async Task<Result<RoomEntity>> UpdateAsync(RoomEntity room, UpdateRoomArgs args)
    {
        var result = await base.UpdateAsync(room, args);
        // Sent after the base update returns; currentTenant.Id is null on the host side.
        await localEventBus.PublishAsync(new RoomUpdatedLocalEto(currentTenant.Id, room.Id));
        return result;
    }

    /// <summary>
    /// The with copy keeps BranchId and changes only the code and name in each matching room.
    /// </summary>
    public Task<Result> UpdateRoomBranchAsync(Guid branchId, string branchCode, string branchName)
        => UpdateAllAsync(r => r.Branch.BranchId == branchId, r => r.SetBranch(r.Branch with { BranchCode = branchCode, BranchName = branchName }));
}
