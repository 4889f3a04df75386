/*
 * Exercises rooms, which belong to a branch and whose weekly working hours must fall inside that
 * branch's hours. Each test builds its own branch with BranchBody and AllDays from BranchTests,
 * creates rooms with the Room body builder and reads them back through the room and branch
 * endpoints. Beyond CRUD it covers refusal of hours outside the branch, an update refusal that
 * leaves the stored hours untouched, the open-rooms check for a service date and the day's hour
 * span of a branch and its rooms.
 */
using static Melteria.Masterdata.Tests.BranchTests;

namespace Melteria.Masterdata.Tests;

[Collection(nameof(HostCollection))]
public class RoomTests(HostFixture host)
{
    /// <summary>
    /// Builds a room body whose code equals its name, with one performing physician under a fresh
    /// user id; the workingTimes array is passed through unchanged.
    /// </summary>
    private static object Room(string name, Guid branchId, object[] workingTimes) => new
    {
        code = name, name, isActive = true, targetCash = 1000.5, targetContracts = 20, maxCapcityPerHour = 4, branchId, workingTimes,
        performingPhysicians = new[] { new { userId = Guid.NewGuid(), userFullName = "Omar Adel" } }
    };

    /// <summary>
    /// Pulls the id of every element of a JSON array, so list answers can be compared with created
    /// ids.
    /// </summary>
    private static List<Guid> Ids(JsonElement list) => list.EnumerateArray().Select(r => r.GetProperty("id").GetGuid()).ToList();

    [Fact]
    public async Task Rooms_are_created_within_their_branch_hours_read_listed_selected_found_by_branch_and_id_updated_and_deleted()
    {
        var crudBranchId = await host.CreateAsync("branch", BranchBody("Crud", AllDays("08:00", "20:00")));
        // The CRUD run needs its own branch open 08:00 to 20:00 so that the 09:00 to 17:00 room
        // hours fall inside it.
        await host.CrudAsync("room", name => Room(name, crudBranchId, AllDays("09:00", "17:00")), "Name", selectList: "rooms-select-two-list", export: true);

        var branchId = await host.CreateAsync("branch", BranchBody("Rooms", AllDays("08:00", "20:00")));
        var id = await host.CreateAsync("room", Room("Found", branchId, AllDays("09:00", "17:00")));
        var room = await host.SendAsync(HttpMethod.Get, $"/api/app/room/{id}");
        Assert.Equal("Rooms", room.GetProperty("branch").GetProperty("branchName").GetString());
        // AllDays gives one entry per weekday, so seven working times come back.
        Assert.Equal(7, room.GetProperty("workingTimes").GetArrayLength());
        Assert.Equal("Omar Adel", room.GetProperty("performingPhysicians")[0].GetProperty("userFullName").GetString());

        Assert.Equal(new[] { id }, Ids(await host.SendAsync(HttpMethod.Get, $"/api/app/room/branches-rooms?branchIds={branchId}")));
        Assert.Equal(new[] { id }, Ids(await host.SendAsync(HttpMethod.Get, $"/api/app/room/by-ids?ids={id}")));
        var withBranch = await host.SendAsync(HttpMethod.Get, "/api/app/room/rooms-select-two-list-with-branch-id");
        Assert.Contains(withBranch.EnumerateArray(), r => r.GetProperty("id").GetGuid() == id && r.GetProperty("branchId").GetGuid() == branchId);
        // The cash window 1000 to 1001 brackets the 1000.5 target set by Room, and the fresh
        // branch holds only this one room, so the count is 1.
        var page = await host.SendAsync(HttpMethod.Get, $"/api/app/room?BranchId={branchId}&TargetCashFrom=1000&TargetCashTo=1001");
        Assert.Equal(1, page.GetProperty("totalCount").GetInt32());
    }

    [Fact]
    public async Task Room_hours_outside_the_branch_hours_are_refused()
    {
        var branchId = await host.CreateAsync("branch", BranchBody("Short", AllDays("08:00", "14:00")));

        // The branch closes at 14:00 and the room asks for 13:00 to 18:00 on day 2, which the
        // expected message names as Monday.
        var (status, body) = await host.SendRawAsync(HttpMethod.Post, "/api/app/room", Room("Late", branchId, [new { day = 2, start = "13:00", end = "18:00" }]));

        // The refusal comes back as status 200 with its text in an errors array, not as an HTTP
        // error status.
        Assert.Equal(200, status);
        Assert.Equal("The working hours of the room Late are outside the branch working hours: Monday (13:00 - 18:00).", body.GetProperty("errors")[0].GetString());
    }

    [Fact]
    public async Task A_refused_room_update_keeps_the_rooms_hours()
    {
        var branchId = await host.CreateAsync("branch", BranchBody("Morning", [new { day = 1, start = "08:00", end = "14:00" }]));
        var id = await host.CreateAsync("room", Room("Early", branchId, [new { day = 1, start = "09:00", end = "13:00" }]));

        // 12:00 to 15:00 runs past the branch's 14:00 close, so the update is refused and the
        // stored 09:00 to 13:00 hours must still read back.
        var (_, refused) = await host.SendRawAsync(HttpMethod.Put, $"/api/app/room/{id}", Room("Early", branchId, [new { day = 1, start = "12:00", end = "15:00" }]));

        Assert.False(refused.GetProperty("isSuccess").GetBoolean());
        var hours = (await host.SendAsync(HttpMethod.Get, $"/api/app/room/{id}")).GetProperty("workingTimes")[0];
        Assert.Equal(("09:00", "13:00"), (hours.GetProperty("start").GetString(), hours.GetProperty("end").GetString()));
    }

    [Fact]
    public async Task The_open_rooms_check_answers_whether_the_branch_and_its_rooms_work_at_the_service_date()
    {
        // Noon UTC of today keeps the date away from midnight when it is turned into local time.
        var serviceDate = DateTime.UtcNow.Date.AddHours(12);
        // Maps the local weekday to the day numbers these bodies use, in which day 2 is Monday and
        // Saturday wraps to 0: on a Monday DayOfWeek is 1, giving day 2, and the closed room and
        // branch then work only on day 3.
        var day = ((int)serviceDate.ToLocalTime().DayOfWeek + 1) % 7;
        var branchId = await host.CreateAsync("branch", BranchBody("Open", AllDays("00:00", "23:59")));
        var open = await host.CreateAsync("room", Room("OpenRoom", branchId, AllDays("00:00", "23:59")));
        var closed = await host.CreateAsync("room", Room("ClosedRoom", branchId, [new { day = (day + 1) % 7, start = "08:00", end = "20:00" }]));
        var closedBranchId = await host.CreateAsync("branch", BranchBody("ClosedBranch", [new { day = (day + 1) % 7, start = "08:00", end = "20:00" }]));

        // Posts a map from one branch id to one room id and returns the body whatever the status,
        // since the refusal texts are read from the body.
        async Task<JsonElement> CheckAsync(Guid branch, Guid room)
            => (await host.SendRawAsync(HttpMethod.Post, $"/api/app/room/has-any-open-rooms-in-branches?serviceDate={serviceDate:O}",
                new Dictionary<Guid, Guid[]> { [branch] = [room] })).Body;

        Assert.True((await CheckAsync(branchId, open)).GetProperty("value").GetBoolean());
        Assert.Equal("The rooms ClosedRoom are not working at the service date.", (await CheckAsync(branchId, closed)).GetProperty("errors")[0].GetString());
        Assert.Equal("The branch ClosedBranch is not working at the service date.", (await CheckAsync(closedBranchId, open)).GetProperty("errors")[0].GetString());
    }

    [Fact]
    public async Task Branch_and_room_working_hours_for_today_span_their_earliest_start_and_latest_end()
    {
        var branchId = await host.CreateAsync("branch", BranchBody("Hours", AllDays("08:00", "20:00")));
        var roomId = await host.CreateAsync("room", Room("HoursRoom", branchId, AllDays("09:00", "17:00")));
        var closedId = await host.CreateAsync("branch", BranchBody("NoHours"));

        var range = await host.SendAsync(HttpMethod.Get, $"/api/app/branch/branch-and-room-working-hours-for-day?branchId={branchId}&roomIds={roomId}");
        var none = await host.SendAsync(HttpMethod.Get, $"/api/app/branch/branch-and-room-working-hours-for-day?branchId={closedId}");

        // The branch works 08:00 to 20:00 and the room 09:00 to 17:00, so the span runs from the
        // earlier start, 8, to the later end, 20.
        Assert.Equal((8, 20, true), (range.GetProperty("startHour").GetInt32(), range.GetProperty("endHour").GetInt32(), range.GetProperty("hasWorkingHours").GetBoolean()));
        // A branch created with no working times answers the full 8 to 24 span with
        // hasWorkingHours false.
        Assert.Equal((8, 24, false), (none.GetProperty("startHour").GetInt32(), none.GetProperty("endHour").GetInt32(), none.GetProperty("hasWorkingHours").GetBoolean()));
    }

    [Fact]
    public Task Create_without_a_target_cash_answers_400_with_the_required_text()
        => host.AssertRequiredAsync("room", "The TargetCash of the Room is required.");
}
