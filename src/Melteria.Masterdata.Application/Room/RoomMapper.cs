/*
 * Maps room entities and their parts to DTOs, list-filter DTOs to query args, and working-time
 * strings back to TimeSpan tuples. ToRoomDto is the central mapping: it calls the branch,
 * working-time and physician mappers for the nested values. Times go out as "hh:mm" strings and
 * come back in through the same exact format.
 */
using Melteria.Masterdata.Args.Room;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Melteria.Masterdata.Room;

public static class RoomMapper
{
    /// <summary>
    /// Arguments follow the RoomDto constructor order, so reordering either side silently swaps
    /// values of the same type. A missing Branch maps to null instead of throwing.
    /// </summary>
    public static RoomDto ToRoomDto(this RoomEntity source)
    {
        return new RoomDto(
             source.Id,
             source.Code,
             source.Name,
             source.SecondaryLanguageName,
             source.Description,
             source.IsActive,
             source.TargetCash,
             source.TargetInsurance,
             source.TargetCopayment,
             source.TargetContracts,
             source.MaxCapcityPerHour,
             source.AllowOverBooking,
             source.OverBookingNumber,
             source.SplitRoomByPerformingPhysician,
             source.RequireModality,
             source.AllowServicesQueue,
             source.Branch is null ? null : source.Branch.ToRoomBranchDto(),
             source.WorkingTimes.Select(x => x.ToRoomWorkingTimeDto()).ToList(),
             source.PerformingPhysicians.Select(x => x.ToRoomPerformingPhysicianDto()).ToList()
            );
    }

    public static RoomBranchDto ToRoomBranchDto(this RoomBranchValueObject source)
    {
        return new RoomBranchDto(
            source.BranchId,
            source.BranchCode,
            source.BranchName);
    }

    /// <summary>
    /// Only the listed filters are carried over. Target cash is filtered as a range, with From and
    /// To mapped separately.
    /// </summary>
    public static RoomCreateFilteredQueryArgs ToRoomCreateFilteredQueryArgs(this RoomGetListDto source)
    {
        return new RoomCreateFilteredQueryArgs()
        {
            Code = source.Code,
            Name = source.Name,
            SecondaryLanguageName = source.SecondaryLanguageName,
            Description = source.Description,
            IsActive = source.IsActive,
            TargetCashFrom = source.TargetCashFrom,
            TargetCashTo = source.TargetCashTo,
            TargetContracts = source.TargetContracts,
            MaxCapcityPerHour = source.MaxCapcityPerHour,
            BranchId = source.BranchId,
        };
    }

    /// <summary>
    /// Times are formatted as two-digit hours and minutes, so 8 hours 30 minutes becomes "08:30".
    /// The hh specifier shows only the hours part, so any whole days in a TimeSpan are dropped.
    /// </summary>
    public static RoomWorkingTimeDto ToRoomWorkingTimeDto(this RoomWorkingTimeValueObject source)
    {
        return new RoomWorkingTimeDto(
            source.RoomId,
            source.RoomCode,
            source.Day,
            source.Start.ToString(@"hh\:mm"),
            source.End.ToString(@"hh\:mm"));
    }

    public static RoomPerformingPhysicianDto ToRoomPerformingPhysicianDto(this RoomPerformingPhysicianValueObject source)
    {
        return new RoomPerformingPhysicianDto(
            source.RoomId,
            source.UserId,
            source.UserFullName);
    }

   

    /// <summary>
    /// Each entry is parsed with the exact "hh:mm" format; "08:30" becomes 8 hours 30 minutes.
    /// Entries where either Start or End fails to parse are dropped without an error. Because the
    /// query runs through AsParallel without AsOrdered, the returned list may not keep the input
    /// order.
    /// </summary>
    public static List<(byte day, TimeSpan start, TimeSpan end)> ToRoomWorkingTimes(this List<RoomWorkingTimes> roomWorkingTimes)
    {
        return roomWorkingTimes.AsParallel()
                .Select(bt =>
                {
                    var startParsed = TimeSpan.TryParseExact(bt.Start, @"hh\:mm", null, out var start);
                    var endParsed = TimeSpan.TryParseExact(bt.End, @"hh\:mm", null, out var end);
                    return new { bt.Day, StartParsed = startParsed, EndParsed = endParsed, StartTime = start, EndTime = end };
                })
                .Where(x => x.StartParsed && x.EndParsed)
                .Select(x => (x.Day, x.StartTime, x.EndTime))
                .ToList();
    }

}
