/*
 * Argument shapes for rooms: update extends the shared lookup args with targets, capacity,
 * overbooking options, branch, physicians and working times, and creation adds only the Id.
 */
using Melteria.Masterdata.Args.Shared;

namespace Melteria.Masterdata.Args.Room;

public class CreateRoomArgs : UpdateRoomArgs
{
    public Guid Id { get; set; }
}

public class UpdateRoomArgs : UpdateLookupArgs
{
    public double TargetCash { get; set; }
    public double TargetInsurance { get; set; }
    public double TargetCopayment { get; set; }
    public int TargetContracts { get; set; }
    public int MaxCapcityPerHour { get; set; }
    public bool AllowOverBooking { get; set; }
    public int OverBookingNumber { get; set; }
    public bool SplitRoomByPerformingPhysician { get; set; }
    /// <summary>
    /// RoomEntity.Update reads neither this list nor WorkingTimes; the entity takes those through
    /// AddRoomPerformingPhysicians and AddRoomWorkingTimes.
    /// </summary>
    public List<(Guid, string)> PerformingPhysicians { get; set; }
    public bool RequireModality { get; set; }
    public bool AllowServicesQueue { get; set; }
    /// <summary>
    /// A null Branch gives a room with no branch.
    /// </summary>
    public RoomValueObjectsArgs Branch { get; set; }
    public List<(byte Day, TimeSpan Start, TimeSpan End)> WorkingTimes { get; set; }
}

public class RoomValueObjectsArgs
{
    public Guid Id { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
}

public class RoomCreateFilteredQueryArgs : LookupCreateFilteredQueryArgs
{
    /// <summary>
    /// Nullable so that each filter can be left unset.
    /// </summary>
    public double? TargetCashFrom { get; set; }
    public double? TargetCashTo { get; set; }
    public int? TargetContracts { get; set; }
    public int? MaxCapcityPerHour { get; set; }
    public Guid? BranchId { get; set; }
}
