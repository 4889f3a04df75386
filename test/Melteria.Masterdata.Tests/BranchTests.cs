/*
 * Integration tests of the branch API run over the shared host fixture. They cover full CRUD with
 * working times and responsible personnel, lookup by ids, the user branch select list, and the
 * default coverage rule. They also cover additional info rows kept in their own repository and the
 * required AE title message. BranchBody builds the request body the other tests, including the
 * cascade tests, reuse; AllDays gives one working time per weekday.
 */
using Melteria.Masterdata.AdditionalInfo;
using Melteria.Masterdata.AdditionalInfoType;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Domain.Repositories;

namespace Melteria.Masterdata.Tests;

[Collection(nameof(HostCollection))]
public class BranchTests(HostFixture host)
{
    /// <summary>
    /// Days are numbered 0 to 6, giving seven entries sharing one start and end; the by-ids test
    /// expects all seven back.
    /// </summary>
    public static object[] AllDays(string start, string end) => Enumerable.Range(0, 7).Select(day => new { day, start, end }).ToArray();

    /// <summary>
    /// Code and name are both the given name; unset working times and additional info go as null,
    /// responsible personnel as an empty array.
    /// </summary>
    public static object BranchBody(string name, object[] workingTimes = null, Guid[] responsiblePersonal = null, object[] additionalInfo = null)
        => new
        {
            code = name, name, isActive = true, latitude = 30.04, longitude = 31.23, pacsRouterAEtitle = "AE", pacsRouterRealIP = new[] { "10.0.0.1" },
            workingTimes, responsiblePersonal = responsiblePersonal ?? [], additionalInfo
        };

    [Fact]
    public async Task Branches_with_working_times_and_responsible_personnel_are_created_read_listed_selected_exported_updated_and_deleted()
    {
        var user = await host.CreateUserAsync("Responsible");
        await host.CrudAsync("branch", name => BranchBody(name, AllDays("08:00", "20:00"), [user.Id]), "Name", selectList: "branches-select-two-list", export: true);

        var id = await host.CreateAsync("branch", BranchBody("ById" + Guid.NewGuid().ToString("N")[..6], AllDays("08:00", "20:00"), [user.Id]));
        // The second id is a fresh Guid with no branch, so Assert.Single shows unknown ids are
        // left out instead of failing the request.
        var branch = Assert.Single((await host.SendAsync(HttpMethod.Get, $"/api/app/branch/by-ids?ids={id}&ids={Guid.NewGuid()}")).EnumerateArray());
        Assert.Equal(7, branch.GetProperty("workingTimes").GetArrayLength());
        Assert.Equal("08:00", branch.GetProperty("workingTimes")[0].GetProperty("start").GetString());
        Assert.Equal(user.UserName, Assert.Single(branch.GetProperty("responsiblePersonal").EnumerateArray()).GetProperty("userName").GetString());
        // The created event is found among the host's captured log lines by event type name and
        // branch id.
        Assert.Contains(host.Logs, l => l.Contains("Melteria.Masterdata.Common.BranchCreatedEto") && l.Contains(id.ToString()));
    }

    [Fact]
    public async Task User_branches_answer_the_active_branches_to_the_signed_in_user()
    {
        var active = await host.CreateAsync("branch", BranchBody("Active" + Guid.NewGuid().ToString("N")[..6]));
        var inactive = await host.CreateAsync("branch", BranchBody("Closed" + Guid.NewGuid().ToString("N")[..6]));
        // Only the second branch is switched off, through an update with isActive false.
        await host.SendAsync(HttpMethod.Put, $"/api/app/branch/{inactive}", new { code = "C", name = "Closed", latitude = 1, longitude = 1, pacsRouterAEtitle = "AE", isActive = false });

        var request = new HttpRequestMessage(HttpMethod.Get, "/api/app/branch/user-branches-select-two-list");
        // The sign-in headers carry a newly made user id that no earlier step refers to.
        request.Headers.Add("X-User-Id", Guid.NewGuid().ToString());
        request.Headers.Add("X-User-Name", "admin");
        // The select list is read from the response's value property.
        var list = (await (await host.CreateClient().SendAsync(request)).Content.ReadFromJsonAsync<JsonElement>()).GetProperty("value").EnumerateArray().ToList();

        Assert.Contains(list, b => b.GetProperty("id").GetGuid() == active);
        Assert.DoesNotContain(list, b => b.GetProperty("id").GetGuid() == inactive);
    }

    [Fact]
    public async Task A_default_coverage_with_a_provider_but_no_plan_is_refused()
    {
        // A default provider is sent with no coverage plan.
        var (status, body) = await host.SendRawAsync(HttpMethod.Post, "/api/app/branch",
            new { code = "DC", name = "Coverage", latitude = 1, longitude = 1, pacsRouterAEtitle = "AE", defaultProviderId = Guid.NewGuid() });

        // This refusal comes back as status 200 with isSuccess false and the error text, not as a
        // 400 like the validation failures.
        Assert.Equal(200, status);
        Assert.False(body.GetProperty("isSuccess").GetBoolean());
        Assert.Equal("A default coverage needs both a provider and a coverage plan.", body.GetProperty("errors")[0].GetString());
    }

    [Fact]
    public async Task Additional_info_values_are_kept_by_the_additional_info_handlers()
    {
        // An additional info type is inserted straight through its repository in a unit of work so
        // the branch body can refer to it by id.
        var typeId = await host.InUnitOfWorkAsync(async services =>
            (await services.GetRequiredService<IRepository<AdditionalInfoTypeEntity, Guid>>().InsertAsync(AdditionalInfoTypeEntity.Create(Guid.NewGuid(), "Tax Number"))).Id);
        Task<List<AdditionalInfoEntity>> RowsAsync(Guid branchId)
            => host.InUnitOfWorkAsync(services => services.GetRequiredService<IRepository<AdditionalInfoEntity, Guid>>().GetListAsync(x => x.EntityTypeId == branchId));
        object Info(string value) => BranchBody("Info", additionalInfo: [new { additionalInfoTypeId = typeId, additionalInfoValue = value }]);

        var id = await host.CreateAsync("branch", Info("123"));
        var row = Assert.Single(await RowsAsync(id));
        // The stored row has entity type B, a copy of the type's name, and the value sent.
        Assert.Equal(("B", "Tax Number", "123"), (row.EntityType, row.AdditionalInfoTypeName, row.AdditionalInfoValue));

        await host.SendAsync(HttpMethod.Put, $"/api/app/branch/{id}", Info("456"));
        // A new value replaces the row instead of adding a second one, as Assert.Single shows, and
        // the branch read shows it too.
        Assert.Equal("456", Assert.Single(await RowsAsync(id)).AdditionalInfoValue);
        Assert.Equal("456", (await host.SendAsync(HttpMethod.Get, $"/api/app/branch/{id}")).GetProperty("additionalInfo")[0].GetProperty("additionalInfoValue").GetString());

        // An update with no additional info removes the branch's rows.
        await host.SendAsync(HttpMethod.Put, $"/api/app/branch/{id}", BranchBody("Info"));
        Assert.Empty(await RowsAsync(id));
    }

    [Fact]
    public Task Create_without_an_ae_title_answers_400_with_the_required_text()
        => host.AssertRequiredAsync("branch", "The PacsRouterAEtitle of the Branch is required.");
}
