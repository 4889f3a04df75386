/*
 * A room is a lookup extended with financial targets, hourly capacity, overbooking and queue
 * options, a branch copy, and lists of working times and performing physicians. Update copies the
 * scalar settings and the branch, while the two lists change only through their own replace and
 * clear methods.
 */
using Melteria.Masterdata.Args.Room;

namespace Melteria.Masterdata.Room;

public class RoomEntity : LookupEntity, IUpdatable<UpdateRoomArgs>
{
    public double TargetCash { get; private set; }
    public double TargetInsurance { get; private set; }
    public double TargetCopayment { get; private set; }
    public int TargetContracts { get; private set; }
    public int MaxCapcityPerHour { get; private set; }
    public bool AllowOverBooking { get; private set; }
    public int OverBookingNumber { get; private set; }
    public bool SplitRoomByPerformingPhysician { get; private set; }
    public bool RequireModality { get; private set; }
    public bool AllowServicesQueue { get; private set; }
    public RoomBranchValueObject Branch { get; private set; }
    /// <summary>
    /// Both lists start empty, so the replace methods can run on a room built by Create.
    /// </summary>
    public List<RoomWorkingTimeValueObject> WorkingTimes { get; private set; } = [];
    public List<RoomPerformingPhysicianValueObject> PerformingPhysicians { get; private set; } = [];

    private RoomEntity()
    {
    }

    public static RoomEntity Create(CreateRoomArgs args)
    {
        var room = new RoomEntity { Id = args.Id };
        // Create goes through Update, so the lists stay empty until a replace method is called.
        room.Update(args);
        return room;
    }

    public void Update(UpdateRoomArgs args)
    {
        // The base class applies the lookup fields first, then the room-specific ones follow.
        base.Update(args);
        TargetCash = args.TargetCash;
        TargetInsurance = args.TargetInsurance;
        TargetCopayment = args.TargetCopayment;
        TargetContracts = args.TargetContracts;
        MaxCapcityPerHour = args.MaxCapcityPerHour;
        AllowOverBooking = args.AllowOverBooking;
        OverBookingNumber = args.OverBookingNumber;
        SplitRoomByPerformingPhysician = args.SplitRoomByPerformingPhysician;
        RequireModality = args.RequireModality;
        AllowServicesQueue = args.AllowServicesQueue;
        // A null branch in args clears the branch instead of throwing.
        Branch = args.Branch == null ? null : new RoomBranchValueObject(args.Branch.Id, args.Branch.Code, args.Branch.Name);
    }

    public void AddRoomPerformingPhysicians(List<RoomPerformingPhysicianValueObject> physicians)
    {
        // Clearing first makes this a replacement: calling it twice with the same list leaves one
        // copy, not two.
        RemoveRoomPerformingPhysicians();
        PerformingPhysicians.AddRange(physicians);
    }

    public void RemoveRoomPerformingPhysicians() => PerformingPhysicians.Clear();

    public void AddRoomWorkingTimes(List<RoomWorkingTimeValueObject> workingTimes)
    {
        // Same replace pattern as the physicians list.
        RemoveRoomWorkingTimes();
        WorkingTimes.AddRange(workingTimes);
    }

    public void RemoveRoomWorkingTimes() => WorkingTimes.Clear();

    /// <summary>
    /// Sets the branch copy directly, unlike Update, which builds it from args.
    /// </summary>
    public void SetBranch(RoomBranchValueObject branch) => Branch = branch;
}

public record RoomBranchValueObject(Guid BranchId, string BranchCode, string BranchName);

/// <summary>
/// Each working time repeats the room id and code alongside the day and hours.
/// </summary>
public record RoomWorkingTimeValueObject(Guid RoomId, string RoomCode, byte Day, TimeSpan Start, TimeSpan End)
{
    public static RoomWorkingTimeValueObject Create(Guid roomId, string roomCode, byte day, TimeSpan start, TimeSpan end)
        => new(roomId, roomCode, day, start, end);
}

public record RoomPerformingPhysicianValueObject(Guid RoomId, Guid UserId, string UserFullName)
{
    public static RoomPerformingPhysicianValueObject Create(Guid roomId, Guid userId, string userFullName) => new(roomId, userId, userFullName);
}
