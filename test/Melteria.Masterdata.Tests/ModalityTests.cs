/*
 * ModalityJobs holds shared helpers. One builds a place: a branch, a room in it, and a modality
 * group inserted directly through the repository inside a unit of work. Others build modality
 * bodies that point at those ids. ModalityTests then checks modality reads, filtered and paged
 * listing, select lists and lookups by group. It also covers refusal of unknown branch or room
 * ids, the spread of modality and room changes to dependent records, cascade delete, export,
 * questioner file ids, and the fake data seeder.
 */
using Melteria.Masterdata.DataSeed;
using Melteria.Masterdata.Modality;
using Melteria.Masterdata.ModalityGroup;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using static Melteria.Masterdata.Tests.BranchTests;
using static Melteria.Masterdata.Tests.ModalityJobs;

namespace Melteria.Masterdata.Tests;

/// <summary>
/// Holds the ids of one test's branch, room and group, plus the unique prefix put on every name.
/// Tests use `with` on it to swap a single id.
/// </summary>
public record ModalityPlace(Guid Branch, Guid Room, Guid Group, string Prefix);

public static class ModalityJobs
{
    /// <summary>
    /// The room's working hours of 09:00 to 17:00 lie inside the branch's 08:00 to 20:00 that
    /// CreatePlaceAsync uses.
    /// </summary>
    public static object RoomBody(string name, Guid branchId)
        => new { code = name, name, isActive = true, targetCash = 100, targetContracts = 2, maxCapcityPerHour = 4, branchId, workingTimes = AllDays("09:00", "17:00") };

    public static async Task<ModalityPlace> CreatePlaceAsync(this HostFixture host)
    {
        var prefix = Unique();
        var branch = await host.CreateAsync("branch", BranchBody($"{prefix} Branch", AllDays("08:00", "20:00")));
        var room = await host.CreateAsync("room", RoomBody($"{prefix} Room", branch));
        // The group is inserted through the repository, not over HTTP, and the Id of the inserted
        // entity is returned.
        var group = await host.InUnitOfWorkAsync(async services =>
            (await services.GetRequiredService<IRepository<ModalityGroupEntity, Guid>>().InsertAsync(ModalityGroupEntity.Create(Guid.NewGuid(), $"{prefix} Group"))).Id);
        return new(branch, room, group, prefix);
    }

    /// <summary>
    /// The weight defaults to 150 and the questioner is optional. The update test passes 99 to see
    /// the weight carried onto modality services.
    /// </summary>
    public static object ModalityBody(ModalityPlace place, string name, decimal weight = 150, object questioner = null)
        => new { code = name, name, commonName = "Somatom", groupId = place.Group, roomNumber = 3, patientMaxWeight = weight, branchId = place.Branch, roomId = place.Room, isActive = true, modalityQuestioner = questioner };

    /// <summary>
    /// The name is prefixed with place.Prefix, so modalities from different tests can be told apart
    /// and filtered by prefix.
    /// </summary>
    public static Task<Guid> CreateModalityAsync(this HostFixture host, ModalityPlace place, string name, object questioner = null)
        => host.CreateAsync("modality", ModalityBody(place, $"{place.Prefix} {name}", questioner: questioner));

}

[Collection(nameof(HostCollection))]
public class ModalityTests(HostFixture host)
{
    private const string Api = "/api/app/modality";

    /// <summary>
    /// Keeps the order of the list, which the paging assertion depends on.
    /// </summary>
    private static List<Guid> Ids(JsonElement list) => list.EnumerateArray().Select(m => m.GetProperty("id").GetGuid()).ToList();

    [Fact]
    public async Task Two_modalities_in_a_branch_room_and_group_are_read_listed_selected_and_found_by_group()
    {
        var place = await host.CreatePlaceAsync();
        // B is created before A, so the page order below comes from the Name sort, not from
        // creation order.
        var b = await host.CreateModalityAsync(place, "B");
        var a = await host.CreateModalityAsync(place, "A");

        var read = await host.SendAsync(HttpMethod.Get, $"{Api}/{b}");
        Assert.Equal($"{place.Prefix} Group", read.GetProperty("group").GetProperty("name").GetString());
        Assert.Equal($"{place.Prefix} Room", read.GetProperty("room").GetProperty("name").GetString());
        Assert.Equal($"{place.Prefix} Branch", read.GetProperty("branch").GetProperty("name").GetString());

        // The filters match both modalities, so totalCount is 2. Sorted by Name and skipping one
        // with a page size of one, the page holds only B.
        var page = await host.SendAsync(HttpMethod.Get, $"{Api}?Name={place.Prefix}&GroupId={place.Group}&RoomId={place.Room}&Sorting=Name&SkipCount=1&MaxResultCount=1");
        Assert.Equal(2, page.GetProperty("totalCount").GetInt32());
        Assert.Equal(new[] { b }, Ids(page.GetProperty("items")));

        var select = await host.SendAsync(HttpMethod.Get, $"{Api}/modalities-select-two-list");
        Assert.Contains(select.EnumerateArray(), i => i.GetProperty("id").GetGuid() == a && i.GetProperty("text").GetString() == $"{place.Prefix} A");
        var groups = await host.SendAsync(HttpMethod.Get, "/api/app/modality-group-lookup/modality-groups-select-two-list");
        Assert.Contains(groups.EnumerateArray(), i => i.GetProperty("id").GetGuid() == place.Group && i.GetProperty("text").GetString() == $"{place.Prefix} Group");

        // A random group id is added to show that unknown ids are ignored. The result order is not
        // fixed, so both sides are sorted.
        var byGroup = await host.SendAsync(HttpMethod.Get, $"{Api}/by-modality-group?modalityGroupIds={place.Group}&modalityGroupIds={Guid.NewGuid()}");
        Assert.Equal(new[] { a, b }.Order(), Ids(byGroup).Order());
    }

    [Fact]
    public async Task An_unknown_branch_or_room_is_refused_with_its_text()
    {
        var place = await host.CreatePlaceAsync();

        // Each case replaces one id with a fresh Guid and expects an error naming that entity and
        // field.
        foreach (var (changed, entity, field) in new[] { (place with { Branch = Guid.NewGuid() }, "BranchEntity", "BranchId"), (place with { Room = Guid.NewGuid() }, "RoomEntity", "RoomId") })
        {
            var (status, body) = await host.SendRawAsync(HttpMethod.Post, Api, ModalityBody(changed, place.Prefix));
            // The refusal arrives as status 200 with an errors list in the body, not as an HTTP
            // error.
            Assert.Equal(200, status);
            Assert.Equal($"No {entity} with this {field} was found.", body.GetProperty("errors")[0].GetString());
        }
    }

    [Fact]
    public async Task Updating_a_modality_renames_it_on_its_modality_services()
    {
        var place = await host.CreatePlaceAsync();
        var id = await host.CreateModalityAsync(place, "Old");
        var modalityService = await ModalityServiceTests.CreateModalityServiceAsync(host, id, $"{place.Prefix} Service");

        // The update renames the modality and sets the weight to 99.
        var updated = await host.SendAsync(HttpMethod.Put, $"{Api}/{id}", ModalityBody(place, $"{place.Prefix} New", weight: 99));

        Assert.Equal($"{place.Prefix} New", updated.GetProperty("name").GetString());
        var read = await host.SendAsync(HttpMethod.Get, $"/api/app/modality-service/{modalityService}");
        // The modality service shows the new name and weight, so both are copied onto the
        // modality's dependent rows.
        Assert.Equal($"{place.Prefix} New", read.GetProperty("modalityName").GetString());
        Assert.Equal(99, read.GetProperty("patientMaxWeight").GetDecimal());
        // The host logs must mention the changed-modality event along with this modality's id.
        Assert.Contains(host.Logs, l => l.Contains(nameof(ModalityChangedDistributedEto)) && l.Contains(id.ToString()));
    }

    [Fact]
    public async Task Deleting_a_modality_removes_it_and_its_modality_services()
    {
        var place = await host.CreatePlaceAsync();
        var id = await host.CreateModalityAsync(place, "Gone");
        var modalityService = await ModalityServiceTests.CreateModalityServiceAsync(host, id, $"{place.Prefix} Service");

        await host.SendAsync(HttpMethod.Delete, $"{Api}/{id}");

        Assert.Equal(404, (await host.SendRawAsync(HttpMethod.Get, $"{Api}/{id}")).Status);
        // Deleting the modality also deletes its modality service.
        Assert.Equal(404, (await host.SendRawAsync(HttpMethod.Get, $"/api/app/modality-service/{modalityService}")).Status);
    }

    [Fact]
    public async Task Export_downloads_a_header_row_and_a_row_per_modality()
    {
        var place = await host.CreatePlaceAsync();
        await host.CreateModalityAsync(place, "One");
        await host.CreateModalityAsync(place, "Two");

        // Filtering by the prefix keeps only this test's two modalities in the export.
        var sheet = (await host.ExportAsync($"{Api}/export", new { name = place.Prefix })).GetSheetAt(0);

        Assert.Equal(new[] { "Code", "Name", "Common Name", "Group" }, Enumerable.Range(0, 4).Select(i => sheet.GetRow(0).GetCell(i).StringCellValue));
        // LastRowNum is zero-based, so 2 means the header plus one row per modality.
        Assert.Equal(2, sheet.LastRowNum);
        // Column 17 of each data row holds the branch name.
        Assert.Equal($"{place.Prefix} Branch", sheet.GetRow(1).GetCell(17).StringCellValue);
        // An unknown sort column fails the export with 500.
        Assert.Equal(500, (await host.SendRawAsync(HttpMethod.Post, $"{Api}/export", new { sorting = "NoSuchColumn" })).Status);
        // A MaxResultCount of 1001 is refused with 400.
        Assert.Equal(400, (await host.SendRawAsync(HttpMethod.Get, $"{Api}?MaxResultCount=1001")).Status);
    }

    [Fact]
    public async Task Questioner_file_ids_are_listed_until_the_questioner_is_removed()
    {
        var place = await host.CreatePlaceAsync();
        var fileId = Guid.NewGuid();
        // Only this modality gets a questioner; the other has none.
        var id = await host.CreateModalityAsync(place, "Questioner", new { fileId, fileName = "q.pdf", filePath = "/files/q.pdf" });
        var other = await host.CreateModalityAsync(place, "Plain");

        // Asking for both modalities returns only the file id of the one with a questioner.
        Assert.Equal(new[] { fileId }, (await host.SendAsync(HttpMethod.Get, $"{Api}/questioner-modality-file-id?ModalityIds={id}&ModalityIds={other}")).Deserialize<Guid[]>());

        // The delete answers true, after which the file id is no longer listed and the modality's
        // questioner reads as null.
        Assert.True((await host.SendAsync(HttpMethod.Delete, $"{Api}/{id}/questioner-modality")).GetBoolean());
        Assert.Empty((await host.SendAsync(HttpMethod.Get, $"{Api}/questioner-modality-file-id?ModalityIds={id}")).EnumerateArray());
        Assert.Equal(JsonValueKind.Null, (await host.SendAsync(HttpMethod.Get, $"{Api}/{id}")).GetProperty("modalityQuestioner").ValueKind);
    }

    [Fact]
    public async Task Renaming_a_room_renames_it_on_its_modalities()
    {
        var place = await host.CreatePlaceAsync();
        var id = await host.CreateModalityAsync(place, "InRoom");

        // The room is renamed through the room API, not through the modality.
        await host.SendAsync(HttpMethod.Put, $"/api/app/room/{place.Room}", RoomBody($"{place.Prefix} Renamed", place.Branch));

        // The modality's room name follows the rename.
        Assert.Equal($"{place.Prefix} Renamed", (await host.SendAsync(HttpMethod.Get, $"{Api}/{id}")).GetProperty("room").GetProperty("name").GetString());
    }

    [Fact]
    public async Task The_fake_data_seeder_creates_modality_groups_and_modalities_in_the_existing_branches_and_rooms()
    {
        // A place is created first so the seeder has a branch and a room to put its modalities in.
        await host.CreatePlaceAsync();
        // MaxResultCount=1 is enough to read totalCount. The group count is the length of the
        // group select list.
        async Task<(int Modalities, int Groups)> CountAsync()
            => ((await host.SendAsync(HttpMethod.Get, $"{Api}?MaxResultCount=1")).GetProperty("totalCount").GetInt32(),
                (await host.SendAsync(HttpMethod.Get, "/api/app/modality-group-lookup/modality-groups-select-two-list")).GetArrayLength());
        var before = await CountAsync();

        await host.InUnitOfWorkAsync(async services =>
        {
            // Seeds two modalities. The assertion expects two new groups as well.
            await services.GetRequiredService<FakeDataSeeder>().SeedModalities(services.GetRequiredService<IModalityAppService>(), 2);
            return true;
        });

        // Both exact deltas rely on no other test in the collection running at the same time, as
        // xUnit runs a collection's tests one after another.
        Assert.Equal((before.Modalities + 2, before.Groups + 2), await CountAsync());
    }
}
