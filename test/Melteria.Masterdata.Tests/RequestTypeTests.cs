/*
 * Checks request types, which belong to a branch and carry a list of handlers. Each test first
 * creates a branch through the branch endpoint, then expects request type reads to answer with
 * that branch's name and the stored handler entries. It also checks the two select lists the
 * request-type service offers, for branches and for handler types.
 */
namespace Melteria.Masterdata.Tests;

[Collection(nameof(HostCollection))]
public class RequestTypeTests(HostFixture host)
{
    [Fact]
    public async Task Request_types_with_handlers_for_a_branch_are_created_read_listed_updated_and_deleted()
    {
        var branchId = await host.CreateAsync("branch", BranchTests.BranchBody("Portal"));
        var handler = new { handlerId = Guid.NewGuid(), handlerName = "Mona Adel" };
        await host.CrudAsync("request-type", name => new { name, requestHandlerType = 1, branchId, requestType = "Approval", requestHandlerValueObject = new[] { handler } }, "Name");

        var id = await host.CreateAsync("request-type", new { name = "Refund", branchId, requestHandlerValueObject = new[] { handler } });
        var read = await host.SendAsync(HttpMethod.Get, $"/api/app/request-type/{id}");
        Assert.Equal("Portal", read.GetProperty("branchName").GetString());
        Assert.Equal("Mona Adel", read.GetProperty("requestHandlerValueObject")[0].GetProperty("handlerName").GetString());

        // The request type created just above sends no requestHandlerType, and this filter on type
        // 0 within the fresh branch expects exactly one item, while the CRUD run's record used
        // type 1.
        var page = await host.SendAsync(HttpMethod.Get, $"/api/app/request-type?BranchId={branchId}&RequestHandlerType=0");
        Assert.Equal("Portal", Assert.Single(page.GetProperty("items").EnumerateArray()).GetProperty("branchName").GetString());
    }

    [Fact]
    public async Task The_branch_and_handler_type_select_lists_answer_branches_and_handler_types()
    {
        var branchId = await host.CreateAsync("branch", BranchTests.BranchBody("Selectable"));

        var branches = await host.SendAsync(HttpMethod.Get, "/api/app/request-type/branch-select-two-list");
        var types = await host.SendAsync(HttpMethod.Get, "/api/app/request-type/hadler-type-select-two-list");

        Assert.Contains(branches.EnumerateArray(), b => b.GetProperty("id").GetGuid() == branchId && b.GetProperty("text").GetString() == "Selectable");
        // Order matters here: the handler types must come back as value 0 Primary, then value 1
        // Secondary.
        Assert.Equal(new[] { "0:Primary", "1:Secondary" }, types.EnumerateArray().Select(t => $"{t.GetProperty("value").GetString()}:{t.GetProperty("text").GetString()}"));
    }
}
