/*
 * Manages room master data: it reads, lists, creates, updates and deletes rooms through
 * RoomManager, and maps entities to DTOs with RoomMapper inside ResultDto wrappers. Create and
 * update copy the chosen branch's id, code and name into the room, attach performing physicians
 * and weekly working times, and check that each room slot fits inside one branch slot on the same
 * day before the manager saves anything. HasAnyOpenRoomsInBranchesAsync checks a single service
 * instant against branch hours first, then room hours. Days are bytes from 0 = Saturday to 6 =
 * Friday; GetDayName and GetDayOfWeekByte share this scheme, and it is compared directly with
 * stored Day values.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using FluentResults;
using Melteria.Masterdata.Localization;
using Melteria.Masterdata.Extensions;
using Melteria.Shared.Common;
using Melteria.Masterdata.PagedResultToSelectTwo;
using Microsoft.Extensions.Localization;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using Melteria.Masterdata.Branch;
using Melteria.Masterdata.Args.Room;
using Volo.Abp.Application.Dtos;

namespace Melteria.Masterdata.Room
{
    public class RoomAppService : MasterdataAppService<RoomGetListDto, RoomDto>, IRoomAppService
    {
        /// <summary>
        /// Each of these properties resolves its service through LazyServiceProvider when first
        /// read, not through the constructor.
        /// </summary>
        private RoomManager _roomManager => LazyServiceProvider.LazyGetRequiredService<RoomManager>();
        private BranchManager _branchManager => LazyServiceProvider.LazyGetRequiredService<BranchManager>();
        private IStringLocalizer<MasterdataResource> _localizer => LazyServiceProvider.LazyGetRequiredService<IStringLocalizer<MasterdataResource>>();

        /// <summary>
        /// Column names handed to the MasterdataAppService base through this override.
        /// </summary>
        protected override string[] ExcludedColumns => ["Id", "Branch","WorkingTimes"];

        public RoomAppService(IStringLocalizer<MasterdataResource> localizer) : base(localizer)
        {
        }

        //--------------------------------------------Get
        //get by id
        public async Task<ResultDto<RoomDto>> GetAsync(Guid id)
        {
            // Reading Value on a failed FluentResults result throws, so a missing room surfaces as
            // an exception rather than a failed ResultDto.
            var existing = await _roomManager.GetAsync(id);
            return Result.Ok(RoomMapper.ToRoomDto(existing.Value)).ToResultDto();
        }

        //get list
        public override async Task<ResultDto<PagedResultDto<RoomDto>>> GetListAsync(RoomGetListDto input)
        {
            var queryResult = await _roomManager.CreateFilteredQuery(RoomMapper.ToRoomCreateFilteredQueryArgs(input));
            var filteredQuery = queryResult.Value;
            // The count is taken before sorting and paging, so TotalCount is the size of the whole
            // filtered set, not of the returned page.
            var totalCount = await AsyncExecuter.CountAsync(filteredQuery);
            filteredQuery = filteredQuery.ApplySorting(input.Sorting);
            // Paging comes after sorting so that skip and take act on a stable order.
            filteredQuery = filteredQuery.ApplyPaging(input.SkipCount, input.MaxResultCount);
            var rooms = await AsyncExecuter.ToListAsync(filteredQuery);

            var result = new PagedResultDto<RoomDto>
            {
                Items = rooms.Select(x => RoomMapper.ToRoomDto(x)).ToList(),
                TotalCount = totalCount
            };

            return Result.Ok(result).ToResultDto();
        }

        //get rooms select two list
        public async Task<ResultDto<List<SelectTwoDto<Guid>>>> GetRoomsSelectTwoListAsync()
        {
            // This applies no filter, so every room the queryable exposes becomes one option, with
            // its Name as the text.
            var queryResult = await _roomManager.GetQueryableAsync();
            var rooms = await queryResult.Value
                .Select(c => new SelectTwoDto<Guid>(c.Id)
                {
                    Text = c.Name
                })
                .ToListAsync();
            return Result.Ok(rooms).ToResultDto();
        }

        public async Task<ResultDto<List<RoomWithBranchDto>>> GetRoomsSelectTwoListWithBranchIdAsync()
        {
            var queryResult = await _roomManager.GetQueryableAsync();
            var rooms = await queryResult.Value
                .Select(c => new RoomWithBranchDto(c.Id, c.Name, c.Branch != null ? c.Branch.BranchId : null))
                .ToListAsync();
            return Result.Ok(rooms).ToResultDto();
        }

        //--------------------------------------------Create
        public async Task<ResultDto<RoomDto>> CreateAsync(CreateUpdateRoomDto input)
        {
            RoomValueObjectsArgs? branch = null;

            // With no BranchId the room is created without a branch, and the working-hours check
            // below is skipped as well.
            if (input.BranchId != null)
            {
                var branchResultValue = await _branchManager.GetAsync(input.BranchId.Value);
                // Value throws if the branch lookup failed, so an unknown BranchId stops creation
                // here.
                var branchEntity = branchResultValue.Value;
                branch = new RoomValueObjectsArgs()
                {
                    Id = branchEntity.Id,
                    Code = branchEntity.Code,
                    Name = branchEntity.Name
                };
            }

            var args = new CreateRoomArgs
            {
                Id = GuidGenerator.Create(),
                Code = input.Code,
                Name = input.Name,
                SecondaryLanguageName = input.SecondaryLanguageName,
                Description = input.Description,
                IsActive = input.IsActive,

                TargetCash = input.TargetCash,
                TargetInsurance = input.TargetInsurance,
                TargetCopayment = input.TargetCopayment,
                TargetContracts = input.TargetContracts,
                MaxCapcityPerHour = input.MaxCapcityPerHour,
                AllowOverBooking = input.AllowOverBooking,
                OverBookingNumber = input.OverBookingNumber,
                SplitRoomByPerformingPhysician = input.SplitRoomByPerformingPhysician,
                PerformingPhysicians = input.PerformingPhysicians?.Select(pp => (pp.UserId, pp.UserFullName)).ToList(),
                RequireModality = input.RequireModality,
                AllowServicesQueue = input.AllowServicesQueue,

                Branch = branch,
                WorkingTimes = input.WorkingTimes != null ? RoomMapper.ToRoomWorkingTimes(input.WorkingTimes) : null
            };

            // The child value objects below need roomEntity.Id (and Code for working times), so
            // they can only be built after the entity exists.
            var roomEntity = RoomEntity.Create(args);

            if (args.PerformingPhysicians != null && args.PerformingPhysicians.Any())
            {
                var physicians = args.PerformingPhysicians
                    .Select(x => RoomPerformingPhysicianValueObject.Create(roomEntity.Id, x.Item1, x.Item2))
                    .ToList();

                roomEntity.AddRoomPerformingPhysicians(physicians);
            }

            if (args.WorkingTimes != null && args.WorkingTimes.Any())
            {
                var workingTimes = args.WorkingTimes
                    .Select(x => RoomWorkingTimeValueObject.Create(roomEntity.Id, roomEntity.Code, x.Item1, x.Item2, x.Item3))
                    .ToList();

                roomEntity.AddRoomWorkingTimes(workingTimes);
            }

            // Validation runs after the entity is built but before _roomManager.CreateAsync, so a
            // conflict returns a failure and nothing is passed on for saving.
            if (input.BranchId != null && args.WorkingTimes != null && args.WorkingTimes.Any())
            {
                var validationResult = await ValidateRoomWorkingHoursAgainstBranchAsync(
                    input.BranchId.Value, 
                    args.WorkingTimes,
                    input.Name);
                
                if (validationResult.IsFailed)
                    return Result.Fail<RoomDto>(validationResult.Errors).ToResultDto();
            }

            // The manager can still refuse the room; its errors are passed through unchanged.
            var result = await _roomManager.CreateAsync(roomEntity);

            if (result.IsFailed)
                return Result.Fail<RoomDto>(result.Errors).ToResultDto();

            return Result.Ok(RoomMapper.ToRoomDto(result.ValueOrDefault)).ToResultDto();
        }

        //--------------------------------------------Update
        public async Task<ResultDto<RoomDto>> UpdateAsync(Guid id, CreateUpdateRoomDto input)
        {
            RoomValueObjectsArgs? branch = null;

            // As in CreateAsync, a non-null BranchId that the manager cannot load throws when
            // Value is read.
            if (input.BranchId != null)
            {
                var branchResultValue = await _branchManager.GetAsync(input.BranchId.Value);
                var branchEntity = branchResultValue.Value;
                branch = new RoomValueObjectsArgs
                {
                    Id = branchEntity.Id,
                    Code = branchEntity.Code,
                    Name = branchEntity.Name
                };
            }

            var existingRoomResult = await _roomManager.GetAsync(id);
            var roomEntity = existingRoomResult.Value;

            var args = new UpdateRoomArgs()
            {
                Code = input.Code,
                Name = input.Name,
                SecondaryLanguageName = input.SecondaryLanguageName,
                Description = input.Description,
                IsActive = input.IsActive,

                TargetCash = input.TargetCash,
                TargetInsurance = input.TargetInsurance,
                TargetCopayment = input.TargetCopayment,
                TargetContracts = input.TargetContracts,
                MaxCapcityPerHour = input.MaxCapcityPerHour,
                AllowOverBooking = input.AllowOverBooking,
                OverBookingNumber = input.OverBookingNumber,
                SplitRoomByPerformingPhysician = input.SplitRoomByPerformingPhysician,
                PerformingPhysicians = input.PerformingPhysicians?.Select(pp => (pp.UserId, pp.UserFullName)).ToList(),
                RequireModality = input.RequireModality,
                AllowServicesQueue = input.AllowServicesQueue,

                Branch = branch,
                WorkingTimes = input.WorkingTimes != null ? RoomMapper.ToRoomWorkingTimes(input.WorkingTimes) : null
            };

            // The branch check runs before the entity is touched, so a conflict leaves the loaded
            // room unchanged.
            if (input.BranchId != null && args.WorkingTimes is not null && args.WorkingTimes.Any())
            {
                var validationResult = await ValidateRoomWorkingHoursAgainstBranchAsync(
                    input.BranchId.Value, 
                    args.WorkingTimes,
                    input.Name); 
                if (validationResult.IsFailed)
                    return Result.Fail<RoomDto>(validationResult.Errors).ToResultDto();
            }

            // A null or empty physician list from the caller clears the room's physicians; a
            // non-empty one goes through AddRoomPerformingPhysicians. The condition tests input
            // but reads args, which is non-null whenever input's list is.
            if (input.PerformingPhysicians != null && input.PerformingPhysicians.Count > 0)
            {
                var physicians = args.PerformingPhysicians
                    .Select(x => RoomPerformingPhysicianValueObject.Create(roomEntity.Id, x.Item1, x.Item2))
                    .ToList();

                roomEntity.AddRoomPerformingPhysicians(physicians);
            }
            else
            {
                roomEntity.RemoveRoomPerformingPhysicians();
            }

            // Working times follow the same rule: a null or empty list removes them all.
            if (input.WorkingTimes != null && input.WorkingTimes.Count > 0)
            {
                var workingTimes = args.WorkingTimes
                    .Select(x => RoomWorkingTimeValueObject.Create(roomEntity.Id, roomEntity.Code, x.Item1, x.Item2, x.Item3))
                    .ToList();

                roomEntity.AddRoomWorkingTimes(workingTimes);
            }
            else
            {
                roomEntity.RemoveRoomWorkingTimes();
            }

            // The child collections are already changed on roomEntity, and the scalar fields
            // travel in args for the manager to apply.
            var roomResult = await _roomManager.UpdateAsync(roomEntity, args);

            if (roomResult.IsFailed)
                return Result.Fail<RoomDto>(roomResult.Errors).ToResultDto();

            return Result.Ok(RoomMapper.ToRoomDto(roomResult.ValueOrDefault )).ToResultDto();
        }
        
        //--------------------------------------------Delete
        public async Task<ResultDto> DeleteAsync(Guid id)
        {
            // The awaited value is not inspected; a new Result carries no errors, so the response
            // is a success once the call returns without throwing.
            await _roomManager.DeleteAsync(id);
            return new Result().ToResultDto();
        }

        /// <summary>
        /// Returns Ok(true) when there is nothing to check. It fails when the branch has no working
        /// hours at all, or when any room slot does not fit, and then lists every offending slot in
        /// one localized message.
        /// </summary>
        private async Task<FluentResults.Result<bool>> ValidateRoomWorkingHoursAgainstBranchAsync(
            Guid branchId,
            List<(byte Day, TimeSpan Start, TimeSpan End)> roomWorkingTimes,
            string roomName)
        {
            if (roomWorkingTimes == null || !roomWorkingTimes.Any())
                return Result.Ok(true);

            var branchWorkingTimes = await GetBranchWorkingTimesAsync(branchId);

            if (!branchWorkingTimes.Any())
            {
                // A branch with no hours fails every room slot, so this is reported once instead
                // of once per day.
                return Result.Fail<bool>(_localizer["BranchHasNoWorkingHours"]);
            }

            var conflictingDays = FindConflictingDays(roomWorkingTimes, branchWorkingTimes);

            if (conflictingDays.Any())
            {
                // Entries look like "Monday" when the branch is closed that day, or "Monday (09:00
                // - 17:00)" when the room slot falls outside the branch hours.
                var conflictMessage = string.Join(", ", conflictingDays);
                return Result.Fail<bool>(_localizer["RoomWorkingHoursConflictWithBranch", roomName, conflictMessage]);
            }

            return Result.Ok(true);
        }

        private async Task<List<(byte Day, TimeSpan Start, TimeSpan End)>> GetBranchWorkingTimesAsync(Guid branchId)
        {
            var branchResult = await _branchManager.GetQueryableAsync();
            
            // The query projects to an anonymous type because tuple literals are not allowed in
            // expression trees; the conversion to tuples happens in memory inside the
            // continuation.
            return await branchResult.Value
                .Where(b => b.Id == branchId)
                .SelectMany(b => b.WorkingTimes)
                .Select(wt => new { wt.Day, wt.Start, wt.End })
                .ToListAsync()
                .ContinueWith(task => task.Result
                    .Select(wt => (wt.Day, wt.Start, wt.End))
                    .ToList());
        }

        /// <summary>
        /// Each room slot adds at most one entry, so a day with two bad slots can appear twice.
        /// </summary>
        private List<string> FindConflictingDays(
            List<(byte Day, TimeSpan Start, TimeSpan End)> roomWorkingTimes,
            List<(byte Day, TimeSpan Start, TimeSpan End)> branchWorkingTimes)
        {
            var conflictingDays = new List<string>();

            foreach (var roomTime in roomWorkingTimes)
            {
                // Only branch slots on the same day byte are candidates; an overnight branch slot
                // is matched by its start day only.
                var branchTimesForDay = branchWorkingTimes.Where(bwt => bwt.Day == roomTime.Day).ToList();

                if (!branchTimesForDay.Any())
                {
                    conflictingDays.Add(GetDayName(roomTime.Day));
                    continue;
                }

                if (!IsRoomTimeValidForAnyBranchTime(roomTime, branchTimesForDay))
                {
                    conflictingDays.Add(FormatConflictMessage(roomTime));
                }
            }

            return conflictingDays;
        }


        /// <summary>
        /// The room slot must lie inside a single branch slot. For example, branch slots
        /// 08:00-12:00 and 12:00-18:00 do not accept a room slot of 10:00-14:00, because neither
        /// slot covers it alone.
        /// </summary>
        private bool IsRoomTimeValidForAnyBranchTime(
            (byte Day, TimeSpan Start, TimeSpan End) roomTime,
            List<(byte Day, TimeSpan Start, TimeSpan End)> branchTimesForDay)
        {
            return branchTimesForDay.Any(branchTime =>
                IsTimeRangeWithinBounds(roomTime.Start, roomTime.End, branchTime.Start, branchTime.End));
        }


        /// <summary>
        /// A range whose end is earlier than its start is treated as crossing midnight, and bounds
        /// are inclusive. With branch 08:00-22:00, room 09:00-17:00 passes. An overnight room never
        /// fits a same-day branch.
        /// </summary>
        private bool IsTimeRangeWithinBounds(TimeSpan rangeStart, TimeSpan rangeEnd, TimeSpan boundStart, TimeSpan boundEnd)
        {
            bool branchSpansOvernight = boundEnd < boundStart;
            bool roomSpansOvernight = rangeEnd < rangeStart;

            // With overnight branch 20:00-04:00, a same-day room must sit wholly after the start
            // or wholly before the end: 21:00-23:00 passes (21:00 >= 20:00), 01:00-03:00 passes
            // (03:00 <= 04:00), and 10:00-12:00 fails. An overnight room must satisfy both bounds;
            // for example, 21:00-03:00 passes.
            if (branchSpansOvernight)
            {
                if (!roomSpansOvernight)
                    return rangeStart >= boundStart || rangeEnd <= boundEnd;
                return rangeStart >= boundStart && rangeEnd <= boundEnd;
            }

            return !roomSpansOvernight &&
                   rangeStart >= boundStart &&
                   rangeEnd <= boundEnd;
        }

        private string FormatConflictMessage((byte Day, TimeSpan Start, TimeSpan End) time)
        {
            // The hh\:mm format prints only the hours and minutes components of each TimeSpan.
            return $"{GetDayName(time.Day)} ({time.Start:hh\\:mm} - {time.End:hh\\:mm})";
        }

        private string GetDayName(byte day)
        {
            // Uses the same 0 = Saturday numbering as GetDayOfWeekByte; any value above 6 prints
            // as "Unknown".
            return day switch
            {
                0 => "Saturday",
                1 => "Sunday",
                2 => "Monday",
                3 => "Tuesday",
                4 => "Wednesday",
                5 => "Thursday",
                6 => "Friday",
                _ => "Unknown"
            };
        }

        //---- Get Branches Rooms
        public async Task<ResultDto<List<RoomDto>>> GetBranchesRoomsAsync(List<Guid> branchIds)
        {
            var roomsResult = await _roomManager.GetQueryableAsync();
            var rooms = roomsResult.Value;

            var filteredRooms = await rooms
                .Where(r => r.Branch != null && branchIds.Contains(r.Branch.BranchId))
                .ToListAsync();

            return Result.Ok<List<RoomDto>>(filteredRooms.Select(x => RoomMapper.ToRoomDto(x)).ToList()).ToResultDto();
        }

        public async Task<ResultDto<List<RoomDto>>> GetByIdsAsync(List<Guid> ids)
        {
            var roomsResult = await _roomManager.GetQueryableAsync();
            var rooms = roomsResult.Value;

            var filteredRooms = await rooms
                .Where(r => r.Branch != null && ids.Contains(r.Id))
                .ToListAsync();

            return Result.Ok<List<RoomDto>>(filteredRooms.Select(x => RoomMapper.ToRoomDto(x)).ToList()).ToResultDto();
        }

        /// <summary>
        /// Succeeds only if every listed branch is open at the instant and every matched room has a
        /// slot covering it. It stops at the first closed branch, or at the first branch with
        /// closed rooms, in dictionary order.
        /// </summary>
        public async Task<ResultDto<bool>> HasAnyOpenRoomsInBranchesAsync(
            Dictionary<Guid, List<Guid>> branchRooms,
            DateTime serviceDate)
        {
            try
            {
                // ToLocalTime leaves a Local value unchanged and treats Utc or Unspecified input
                // as UTC, so the day and time checked are in the server's local zone.
                var currentTime = serviceDate.ToLocalTime().TimeOfDay;
                var currentDay = GetDayOfWeekByte(serviceDate.ToLocalTime().DayOfWeek);

                foreach (var (branchId, roomIds) in branchRooms)
                {
                    if (!await IsBranchOpenAsync(branchId, currentDay, currentTime))
                    {
                        // The branch name is loaded only for the failure message; if no branch
                        // matches, it comes back as null.
                        var branchName = await (await _branchManager.GetQueryableAsync()).Value
                            .Where(b => b.Id == branchId)
                            .Select(b => b.Name)
                            .FirstOrDefaultAsync();

                        return Result.Fail<bool>(_localizer["BranchNotWorkingAtServiceDate", branchName]).ToResultDto();
                    }

                    var closedRooms = await CheckIfBranchRoomsAreOpenAsync(branchId, roomIds, currentDay, currentTime);

                    if (closedRooms.Any()) 
                    {
                        return Result.Fail<bool>(_localizer["RoomNotWorkingAtServiceDate", string.Join(", ", closedRooms)]).ToResultDto();
                    }
                }

                return Result.Ok(true).ToResultDto();
            }
            catch (Exception ex)
            {
                return Result.Fail<bool>($"Error checking room working hours: {ex.Message}").ToResultDto();
            }
        }


        /// <summary>
        /// Maps .NET DayOfWeek onto the 0 = Saturday scheme, for example Monday -&gt; 2. All seven
        /// days are listed, so the default arm is only a fallback.
        /// </summary>
        private byte GetDayOfWeekByte(DayOfWeek dayOfWeek) =>
            dayOfWeek switch
            {
                DayOfWeek.Saturday => 0,
                DayOfWeek.Sunday => 1,
                DayOfWeek.Monday => 2,
                DayOfWeek.Tuesday => 3,
                DayOfWeek.Wednesday => 4,
                DayOfWeek.Thursday => 5,
                DayOfWeek.Friday => 6,
                _ => 0
            };

        /// <summary>
        /// Bounds are inclusive. For 22:00-02:00 (end before start), 01:00 counts as open because
        /// 01:00 &lt;= 02:00. When start equals end, only that exact instant matches.
        /// </summary>
        private bool IsTimeInWorkingHours(TimeSpan currentTime, TimeSpan start, TimeSpan end)
        {
            return end >= start
             ? currentTime >= start && currentTime <= end
             : currentTime >= start || currentTime <= end;
         }

        private async Task<bool> IsBranchOpenAsync(Guid branchId, byte currentDay, TimeSpan currentTime)
        {
            // The open-hours condition is written inline in the query rather than calling
            // IsTimeInWorkingHours, and it keeps the same inclusive, overnight-aware rule.
            return await (await _branchManager.GetQueryableAsync()).Value
                .Where(b => b.Id == branchId)
                .SelectMany(b => b.WorkingTimes)
                .Where(wt => wt.Day == currentDay &&
                    (wt.End >= wt.Start   // start to end same day
                    ? (currentTime >= wt.Start && currentTime <= wt.End)
                    : (currentTime >= wt.Start || currentTime <= wt.End)))  // start to end not same day
                .AnyAsync();
        }

        private async Task<List<string>> CheckIfBranchRoomsAreOpenAsync(Guid branchId, List<Guid> roomIds, byte currentDay, TimeSpan currentTime)
        {
            var roomsResult = await _roomManager.GetQueryableAsync();

            // Listed rooms that do not exist or belong to another branch are not loaded, so they
            // are never reported as closed.
            var rooms = await roomsResult.Value
                .Where(r => roomIds.Contains(r.Id) && r.Branch != null && r.Branch.BranchId == branchId)
                .ToListAsync();

            var closedRooms = new List<string>();

            foreach (var room in rooms)
            {

                // A room with no slot on the current day byte counts as closed, even if a slot
                // from the previous day runs past midnight.
                var hasValidWorkingTime = room.WorkingTimes.Any(wt =>
                    wt.Day == currentDay && IsTimeInWorkingHours(currentTime, wt.Start, wt.End));

                if (!hasValidWorkingTime)
                {
                    closedRooms.Add(room.Name);
                }
            }

            return closedRooms;
        }


    }
}
