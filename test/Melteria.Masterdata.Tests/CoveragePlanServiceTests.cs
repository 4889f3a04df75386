/*
 * Integration tests of coverage plan services, the per-service price and coverage rows of a plan.
 * They cover adding one or many, the read routes, paged listing, select lists, autocomplete,
 * update and the sync lock. They also cover a bulk delete scoped to one plan, validation of
 * percentages and prices, and the log entries each change writes. Each test builds a plan from the
 * shared setup plus an extra service D not yet on the plan.
 */
namespace Melteria.Masterdata.Tests;

[Collection(nameof(HostCollection))]
public class CoveragePlanServiceTests(HostFixture host)
{
    private const string Api = "/api/app/coverage-plan-service";

    /// <summary>
    /// The split is computed here: at 50 with the default 70% coverage it sends 35 for insurance
    /// and 15 for the patient, refundable 100 and provider code P-1.
    /// </summary>
    private static object Item(Guid plan, Guid service, decimal price, decimal coverage = 70) => new
    {
        coveragePlanId = plan, serviceId = service, servicePrice = price, insuranceCoveragePercentage = coverage, insuranceCoveragePrice = price * coverage / 100,
        patientPercentage = 100 - coverage, patientPrice = price * (100 - coverage) / 100, refundablePercentage = 100, providerServiceCode = "P-1",
    };

    /// <summary>
    /// The flag is written into the plan body before creation; D joins the setup's group but is not
    /// added to the plan.
    /// </summary>
    private async Task<(PlanSetup Setup, Guid Service)> PlanWithExtraServiceAsync(bool forceProviderCode = false)
    {
        var s = await host.CreatePlanAsync(body => body["forceUseOfProviderServiceCode"] = forceProviderCode);
        return (s, await host.CreateServiceAsync(s.Prefix, "D", s.Group));
    }

    /// <summary>
    /// Up to 100 log rows, oldest first, so [^1] is the latest change.
    /// </summary>
    private async Task<List<JsonElement>> LogAsync(Guid plan)
        => (await host.SendAsync(HttpMethod.Get, $"/api/app/coverage-plan/coverage-plan-log-list?CoveragePlanId={plan}&Sorting=CreationTime&MaxResultCount=100"))
            .GetProperty("items").EnumerateArray().ToList();

    /// <summary>
    /// Takes the action, the changed field names, and the old and new values, as compared in the
    /// update test.
    /// </summary>
    private static (string, string, string, string) Values(JsonElement log)
        => (log.GetProperty("actionDescription").GetString(), log.GetProperty("changedValue").GetString(), log.GetProperty("oldValue").GetString(),
            log.GetProperty("updatedValue").GetString());

    [Fact]
    public async Task A_service_is_added_to_a_plan_and_read_by_id_by_service_and_for_update()
    {
        var (s, service) = await PlanWithExtraServiceAsync();

        var id = await host.CreateAsync("coverage-plan-service", Item(s.Plan, service, 50));

        var read = await host.SendAsync(HttpMethod.Get, $"{Api}/{id}");
        // A row added by this route has no main price list, so mainPriceListId reads as null.
        Assert.Equal(($"D {s.Prefix}", $"HD{s.Prefix}", 50m, 35m, 15m, JsonValueKind.Null), (read.GetProperty("serviceName").GetString(),
            read.GetProperty("serviceHISCode").GetString(), read.GetProperty("servicePrice").GetDecimal(), read.GetProperty("insuranceCoveragePrice").GetDecimal(),
            read.GetProperty("patientPrice").GetDecimal(), read.GetProperty("mainPriceListId").ValueKind));
        // Lookup by service and plan finds the row; an unknown service gives the error text in
        // errors.
        Assert.Equal(id, (await host.SendAsync(HttpMethod.Get, $"{Api}/by-service-and-coverage-plan-id?serviceId={service}&coveraegPlanId={s.Plan}")).GetProperty("id").GetGuid());
        var (_, none) = await host.SendRawAsync(HttpMethod.Get, $"{Api}/by-service-and-coverage-plan-id?serviceId={Guid.NewGuid()}&coveraegPlanId={s.Plan}");
        Assert.Equal("No CoveragePlanService with this ServiceId was found.", none.GetProperty("errors")[0].GetString());
        var forUpdate = await host.SendAsync(HttpMethod.Get, $"{Api}/{id}/for-update");
        Assert.Equal((s.Plan, service, "P-1"), (forUpdate.GetProperty("coveragePlanId").GetGuid(), forUpdate.GetProperty("serviceId").GetGuid(),
            forUpdate.GetProperty("providerServiceCode").GetString()));
        // The existence check is a POST answering a bare boolean.
        Assert.True((await host.SendAsync(HttpMethod.Post, $"{Api}/is-service-exist-for-coverage-plan?coveragePlanId={s.Plan}&serviceId={service}")).GetBoolean());
        Assert.Equal(("Service added", $"D {s.Prefix}"), ((await LogAsync(s.Plan))[^1].GetProperty("actionDescription").GetString(),
            (await LogAsync(s.Plan))[^1].GetProperty("serviceName").GetString()));
    }

    [Fact]
    public async Task Many_services_are_added_then_listed_sorted_filtered_all_selected_and_autocompleted()
    {
        var (s, service) = await PlanWithExtraServiceAsync(forceProviderCode: true);
        var other = await host.CreateServiceAsync(s.Prefix, "E", s.Group);

        await host.SendAsync(HttpMethod.Post, $"{Api}/many", new[] { Item(s.Plan, service, 50), Item(s.Plan, other, 60) });

        // The plan holds the setup's three services plus D and E, five in all; by name descending
        // (E, D, C, B, A), skipping one with a page of two gives D and C.
        var page = await host.SendAsync(HttpMethod.Get, $"{Api}?CoveragePlanId={s.Plan}&Sorting=serviceName%20desc&SkipCount=1&MaxResultCount=2");
        Assert.Equal(5, page.GetProperty("totalCount").GetInt32());
        Assert.Equal([$"D {s.Prefix}", $"C {s.Prefix}"], page.GetProperty("items").EnumerateArray().Select(i => i.GetProperty("serviceName").GetString()));
        var all = await host.SendAsync(HttpMethod.Get, $"{Api}/all?CoveragePlanId={s.Plan}&ServiceIds={service}&ServiceIds={other}&Name={s.Prefix}");
        // The all route filtered to D and E returns both, compared after sorting prices
        // descending.
        Assert.Equal([60m, 50m], all.EnumerateArray().Select(i => i.GetProperty("servicePrice").GetDecimal()).OrderDescending());
        var select = await host.SendAsync(HttpMethod.Get, $"{Api}/select-list-by-coverage-plan-id?coveragePlanId={s.Plan}");
        // With forceUseOfProviderServiceCode on, the two rows added here show their provider code
        // P-1 and the three setup rows show names; the check puts P-1 first, then sorts by text.
        Assert.Equal(["P-1", "P-1", $"A {s.Prefix}", $"B {s.Prefix}", $"C {s.Prefix}"], select.EnumerateArray().Select(i => i.GetProperty("text").GetString()).OrderByDescending(t => t == "P-1").ThenBy(t => t));
        var names = await host.SendAsync(HttpMethod.Get, $"{Api}/names-for-auto-complete-by-coverage-plan-id?coveragePlanId={s.Plan}&term=e%20{s.Prefix}");
        Assert.Equal($"E {s.Prefix}", Assert.Single(names.GetProperty("results").EnumerateArray()).GetProperty("text").GetString());
        // Skipping the setup's first log entry, each of the two added services logs its own
        // Service added.
        Assert.Equal(["Service added", "Service added"], (await LogAsync(s.Plan)).Skip(1).Select(l => l.GetProperty("actionDescription").GetString()));
    }

    [Fact]
    public async Task Update_and_the_sync_flag_change_the_service_and_are_logged_with_their_values()
    {
        var (s, service) = await PlanWithExtraServiceAsync();
        var id = await host.CreateAsync("coverage-plan-service", Item(s.Plan, service, 50));

        var updated = await host.SendAsync(HttpMethod.Put, $"{Api}/{id}", Item(s.Plan, service, 80));
        // enableSync=false turns lockSynchronization on, as the read below shows; both steps are
        // logged.
        await host.SendAsync(HttpMethod.Put, $"{Api}/coverage-plan-sync-properity?ids={id}&enableSync=false");

        Assert.Equal((80m, 56m), (updated.GetProperty("servicePrice").GetDecimal(), updated.GetProperty("insuranceCoveragePrice").GetDecimal()));
        Assert.True((await host.SendAsync(HttpMethod.Get, $"{Api}/{id}")).GetProperty("lockSynchronization").GetBoolean());
        var log = await LogAsync(s.Plan);
        // At 80 with 70% coverage the update gives 56 and 24; the log lists only the changed
        // fields, 50, 35, 15 becoming 80, 56, 24.
        Assert.Equal(("Service updated", "ServicePrice, InsuranceCoveragePrice, PatientPrice", "50, 35, 15", "80, 56, 24"), Values(log[^2]));
        Assert.Equal(("Service updated", "LockSynchronization", "False", "True"), Values(log[^1]));
        var locked = await host.SendAsync(HttpMethod.Get, $"{Api}?CoveragePlanId={s.Plan}&LockSynchronization=true");
        Assert.Equal(id, Assert.Single(locked.GetProperty("items").EnumerateArray()).GetProperty("id").GetGuid());
    }

    [Fact]
    public async Task Delete_many_removes_only_the_given_services_of_the_plan()
    {
        var (s, service) = await PlanWithExtraServiceAsync();
        var id = await host.CreateAsync("coverage-plan-service", Item(s.Plan, service, 50));
        var other = await host.CreatePlanAsync();
        // A row of a second plan sent in the same delete must survive, since the delete is scoped
        // by coveragePlanId.
        var foreign = (await host.SendAsync(HttpMethod.Get, $"{Api}/all?CoveragePlanId={other.Plan}"))[0].GetProperty("id").GetGuid();

        await host.SendAsync(HttpMethod.Delete, $"{Api}/many?coveragePlanId={s.Plan}&ids={id}&ids={foreign}");

        Assert.Equal(404, (await host.SendRawAsync(HttpMethod.Get, $"{Api}/{id}")).Status);
        // The other plan still has all three of its services.
        Assert.Equal(3, (await host.PlanServicesAsync(other.Plan)).Count);
        Assert.Equal(("Service removed", $"D {s.Prefix}"), ((await LogAsync(s.Plan))[^1].GetProperty("actionDescription").GetString(),
            (await LogAsync(s.Plan))[^1].GetProperty("serviceName").GetString()));
    }

    [Fact]
    public async Task Percentages_outside_0_to_100_negative_prices_and_a_missing_service_are_refused()
    {
        var (s, _) = await PlanWithExtraServiceAsync();

        // Coverage 120 makes the patient percentage -20 and the patient price -10, and the service
        // id is Guid.Empty; those four fields fail, while the insurance price of 60 does not.
        var (status, body) = await host.SendRawAsync(HttpMethod.Post, Api, Item(s.Plan, Guid.Empty, 50, 120));

        Assert.Equal(400, status);
        // Messages are compared sorted, and every failure uses the required wording, even the
        // out-of-range ones.
        Assert.Equal(new[] { "InsuranceCoveragePercentage", "PatientPercentage", "PatientPrice", "ServiceId" }.Select(f => $"The {f} of the Coverage Plan Service is required."),
            body.GetProperty("error").GetProperty("validationErrors").EnumerateArray().Select(e => e.GetProperty("message").GetString()).Order());
    }
}
