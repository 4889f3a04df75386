/*
 * Tests the local copy of users that the service keeps from distributed user events. Tests publish
 * created, updated and deleted events through the host's event bus, then read users, their logs,
 * their branches and the role lookups back over HTTP. LocalUserJobs supplies the publishing
 * helpers, which the schedule tests also use. Each created user gets a random tag in its user
 * name, name, email and extension, so users from different tests do not collide in the shared
 * database.
 */
using Melteria.Masterdata.LocalEventArgs;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Domain.Entities.Events.Distributed;
using Volo.Abp.EventBus.Distributed;

namespace Melteria.Masterdata.Tests;

public static class LocalUserJobs
{
    /// <summary>
    /// Resolves IDistributedEventBus from the host's services. Tests query the effects straight
    /// after this returns.
    /// </summary>
    public static Task PublishAsync<TEto>(this HostFixture host, TEto eto) where TEto : class
        => host.Services.GetRequiredService<IDistributedEventBus>().PublishAsync(eto);

    /// <summary>
    /// Surname is the same for every user, and Roles is empty when no role is given. The tag makes
    /// UserName, Name, Email and ExtensionNumber unique, and the lookup tests search by these
    /// fields.
    /// </summary>
    public static async Task<LocalUserEto> CreateUserAsync(this HostFixture host, string name, string role = null, Guid? creatorId = null)
    {
        var tag = Guid.NewGuid().ToString("N")[..8];
        var user = new LocalUserEto
        {
            Id = Guid.NewGuid(), UserName = $"{name}.{tag}", Name = $"{name}{tag}", Surname = "Adel", Email = $"{tag}@clinic.eg",
            PhoneNumber = "0100", IsActive = true, Roles = role == null ? [] : [role], ExtensionNumber = tag, CreatorId = creatorId
        };
        await host.PublishAsync(new EntityCreatedEto<LocalUserEto>(user));
        return user;
    }
}

[Collection(nameof(HostCollection))]
public class LocalUserTests(HostFixture host)
{
    private const string Lookup = "/api/app/local-user-lookup";

    /// <summary>
    /// Filters the user list by one id and fails unless exactly one item comes back.
    /// </summary>
    private async Task<JsonElement> GetUserAsync(Guid id)
        => Assert.Single((await host.SendAsync(HttpMethod.Get, $"{Lookup}/local-users-list?Ids={id}")).GetProperty("items").EnumerateArray());

    /// <summary>
    /// Lookup endpoints answer either with a bare array or with an object holding results. Items
    /// are either GUID strings or objects with an id, and this helper reduces every shape to a list
    /// of ids.
    /// </summary>
    private async Task<List<Guid>> IdsAsync(string path)
    {
        var value = await host.SendAsync(HttpMethod.Get, $"{Lookup}/{path}");
        return (value.ValueKind == JsonValueKind.Array ? value : value.GetProperty("results")).EnumerateArray()
            .Select(x => x.ValueKind == JsonValueKind.String ? x.GetGuid() : x.GetProperty("id").GetGuid()).ToList();
    }

    [Fact]
    public async Task A_created_user_is_kept_with_its_log_entry()
    {
        // The creator is published first so that its user name can appear as creatorUserName in
        // the second user's log entry.
        var creator = await host.CreateUserAsync("Admin", "SystemAdmin");
        var user = await host.CreateUserAsync("Mona", "Technician", creator.Id);

        var read = await GetUserAsync(user.Id);
        Assert.Equal(user.Email, read.GetProperty("email").GetString());
        Assert.Equal("Technician", read.GetProperty("roles")[0].GetString());

        var log = Assert.Single((await host.SendAsync(HttpMethod.Get, $"{Lookup}/local-user-log-list?LocalUserId={user.Id}")).GetProperty("items").EnumerateArray());
        Assert.Equal(creator.UserName, log.GetProperty("creatorUserName").GetString());
        Assert.Equal(0, log.GetProperty("action").GetInt32());
    }

    [Fact]
    public async Task Updated_and_deleted_users_are_updated_logged_renamed_on_their_branches_and_deactivated()
    {
        var user = await host.CreateUserAsync("Sara");
        // The user is made a responsible person of a branch, so the rename can be checked on the
        // branch too.
        var branchId = await host.CreateAsync("branch", BranchTests.BranchBody("Staffed", responsiblePersonal: [user.Id]));

        user.UserName += ".new";
        user.Surname = "Samir";
        // The same ETO is sent again with changed fields. Its id is unchanged, so the event
        // targets the stored user.
        await host.PublishAsync(new EntityUpdatedEto<LocalUserEto>(user));

        Assert.Equal("Samir", (await GetUserAsync(user.Id)).GetProperty("surname").GetString());
        var logs = (await host.SendAsync(HttpMethod.Get, $"{Lookup}/local-user-log-list?LocalUserId={user.Id}&Sorting=CreationTime")).GetProperty("items");
        // Sorted by creation time, the entries are the creation entry followed by the update
        // entry.
        Assert.Equal(new[] { 0, 1 }, logs.EnumerateArray().Select(l => l.GetProperty("action").GetInt32()));
        var branch = await host.SendAsync(HttpMethod.Get, $"/api/app/branch/{branchId}");
        Assert.Equal(user.UserName, branch.GetProperty("responsiblePersonal")[0].GetProperty("userName").GetString());

        // Deleting keeps the user readable by id, but the asserts below show it becomes inactive
        // and drops out of the general select list.
        await host.PublishAsync(new EntityDeletedEto<LocalUserEto>(user));

        Assert.False((await GetUserAsync(user.Id)).GetProperty("isActive").GetBoolean());
        Assert.DoesNotContain(user.Id, await IdsAsync("local-users-select-two-list"));
    }

    [Fact]
    public async Task The_lookups_answer_users_by_role_name_and_extension()
    {
        var physician = await host.CreateUserAsync("Omar", "PerformingPhysician");
        var sales = await host.CreateUserAsync("Hany", "ResponsibleSales");
        var technician = await host.CreateUserAsync("Aya", "Technician");
        var patient = await host.CreateUserAsync("Ali", "Patient");

        // Lists are checked only against users made in this test, using Contains or Intersect,
        // because the shared database holds users from other tests. The auto-complete lookups can
        // use Equal because the search term is a unique tagged name.
        Assert.Contains(physician.Id, await IdsAsync("performing-physician-select-two-list"));
        Assert.Equal(new[] { physician.Id }, await IdsAsync($"performing-physician-for-auto-complete?term={physician.Name}"));
        Assert.Contains(physician.Id, await IdsAsync("performing-physician-user-id-list"));
        Assert.DoesNotContain(sales.Id, await IdsAsync("performing-physician-user-id-list"));
        Assert.Equal(new[] { sales.Id }, (await IdsAsync("responsible-sales-select-two-list")).Intersect([sales.Id, technician.Id]));
        Assert.Equal(new[] { technician.Id }, (await IdsAsync("technician-select-two-list")).Intersect([sales.Id, technician.Id]));
        Assert.Equal(new[] { technician.Id }, await IdsAsync($"request-handlers-users-for-auto-complete?term={technician.Name}"));
        // A Patient user matches the term but is not returned by the request handlers lookup,
        // while the general select list still holds it.
        Assert.Empty(await IdsAsync($"request-handlers-users-for-auto-complete?term={patient.Name}"));
        Assert.Contains(patient.Id, await IdsAsync("local-users-select-two-list"));

        // Searching by the patient's own email with OnlyMedicalStaff set returns zero, so the flag
        // filters that user out.
        var staff = await host.SendAsync(HttpMethod.Get, $"{Lookup}/local-users-list?SearchInput={patient.Email}&OnlyMedicalStaff=true");
        Assert.Equal(0, staff.GetProperty("totalCount").GetInt32());
        // The extension lookup is a POST with the number in the query, and it answers with the
        // user id as a bare GUID.
        var found = await host.SendAsync(HttpMethod.Post, $"{Lookup}/find-user-id-by-extension?extensionNumber={sales.ExtensionNumber}");
        Assert.Equal(sales.Id, found.GetGuid());
    }
}
