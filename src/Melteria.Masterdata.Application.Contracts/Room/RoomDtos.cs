/*
 * Room contracts. The read model holds cash, insurance, copayment and contract targets, hourly
 * capacity, overbooking and queue flags, the branch, weekly working times and assigned performing
 * physicians. Matching create/update and filter inputs follow. The service adds dropdown, branch
 * and id lookups and an open-room check.
 */
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;

namespace Melteria.Masterdata.Room;

public record RoomDto(Guid Id, string Code, string Name, string SecondaryLanguageName, string Description, bool IsActive, double TargetCash,
    double TargetInsurance, double TargetCopayment, int TargetContracts, int MaxCapcityPerHour, bool AllowOverBooking, int OverBookingNumber,
    bool SplitRoomByPerformingPhysician, bool RequireModality, bool AllowServicesQueue, RoomBranchDto Branch, List<RoomWorkingTimeDto> WorkingTimes,
    List<RoomPerformingPhysicianDto> PerformingPhysicians);

public record RoomBranchDto(Guid BranchId, string BranchCode, string BranchName);

/// <summary>
/// Working times use a day byte plus start and end strings, unlike modality schedules, which use
/// TimeSpan. These types do not fix the string format.
/// </summary>
public record RoomWorkingTimeDto(Guid RoomId, string RoomCode, byte Day, string Start, string End);

public record RoomPerformingPhysicianDto(Guid RoomId, Guid UserId, string UserFullName);

public record RoomWithBranchDto(Guid Id, string Name, Guid? BranchId);

public class RoomWorkingTimes
{
    public byte Day { get; set; }
    public string Start { get; set; }
    public string End { get; set; }
}

public class CreateUpdateRoomPerformingPhysicianDto
{
    public Guid UserId { get; set; }
    public string UserFullName { get; set; }
}

public class CreateUpdateRoomDto : CreateUpdateLookupDto
{
    public double TargetCash { get; set; }
    public double TargetInsurance { get; set; }
    public double TargetCopayment { get; set; }
    public int TargetContracts { get; set; }
    public int MaxCapcityPerHour { get; set; }
    public bool AllowOverBooking { get; set; }
    /// <summary>
    /// Kept apart from AllowOverBooking, so a number can be stored while overbooking is off.
    /// </summary>
    public int OverBookingNumber { get; set; }
    public bool SplitRoomByPerformingPhysician { get; set; }
    public bool RequireModality { get; set; }
    public bool AllowServicesQueue { get; set; }
    /// <summary>
    /// Nullable, so a room can be saved without a branch, and RoomWithBranchDto likewise carries a
    /// nullable BranchId.
    /// </summary>
    public Guid? BranchId { get; set; }
    public List<CreateUpdateRoomPerformingPhysicianDto> PerformingPhysicians { get; set; }
    public List<RoomWorkingTimes> WorkingTimes { get; set; }
}

public class RoomGetListDto : LookupGetListDto
{
    public double? TargetCashFrom { get; set; }
    public double? TargetCashTo { get; set; }
    public int? TargetContracts { get; set; }
    public int? MaxCapcityPerHour { get; set; }
    public Guid? BranchId { get; set; }
}

public interface IRoomAppService : IMasterdataAppService<RoomDto, RoomGetListDto, CreateUpdateRoomDto>
{
    Task<ResultDto<List<SelectTwoDto<Guid>>>> GetRoomsSelectTwoListAsync();
    Task<ResultDto<List<RoomWithBranchDto>>> GetRoomsSelectTwoListWithBranchIdAsync();
    Task<ResultDto<List<RoomDto>>> GetBranchesRoomsAsync(List<Guid> branchIds);
    Task<ResultDto<List<RoomDto>>> GetByIdsAsync(List<Guid> ids);
    /// <summary>
    /// Takes room ids grouped by branch id plus a date, and answers with a single flag for the
    /// whole set.
    /// </summary>
    Task<ResultDto<bool>> HasAnyOpenRoomsInBranchesAsync(Dictionary<Guid, List<Guid>> branchRooms, DateTime serviceDate);
}
