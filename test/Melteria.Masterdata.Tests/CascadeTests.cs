/*
 * Integration tests of how changes spread. Renames reach the copies held by plans, branches and
 * rooms, and a provider's required documents reach plans that inherit them. Deleting a provider
 * removes its plans. Price-list edits and uploads rebuild unlocked plans but not locked ones, and
 * editing a service renames or reprices it wherever it is copied. The helpers build a locked twin
 * plan, look up price-list service rows, and update a provider from its own for-update form.
 */
using Melteria.Masterdata.AdditionalInfoType;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Domain.Repositories;

namespace Melteria.Masterdata.Tests;

[Collection(nameof(HostCollection))]
public class CascadeTests(HostFixture host)
{
    private const string PriceListApi = "/api/app/main-price-list-service";

    private Task<JsonElement> PlanAsync(Guid plan) => host.SendAsync(HttpMethod.Get, $"/api/app/coverage-plan/{plan}");

    /// <summary>
    /// A second plan on the same lists with lockSynchronization on, used to check that list changes
    /// skip locked plans.
    /// </summary>
    private async Task<Guid> LockedPlanOnSameListsAsync(PlanSetup s)
    {
        var body = CoveragePlanJobs.PlanBody(s, $"Locked {s.Prefix}");
        body["lockSynchronization"] = true;
        return await host.CreateAsync("coverage-plan", body);
    }

    /// <summary>
    /// Takes the first row for the price list and service pair; index 0 throws if the pair matches
    /// nothing.
    /// </summary>
    private async Task<Guid> PriceListServiceIdAsync(Guid priceList, Guid service)
        => (await host.SendAsync(HttpMethod.Get, $"{PriceListApi}?MainPriceListId={priceList}&ServiceId={service}")).GetProperty("items")[0].GetProperty("id").GetGuid();

    /// <summary>
    /// Reads the for-update form, copies every property into a dictionary of raw JSON values, lets
    /// the caller overwrite entries, and sends the whole dictionary back, so untouched fields keep
    /// their current values.
    /// </summary>
    private async Task<JsonElement> UpdateProviderAsync(Guid provider, Action<JsonElement, Dictionary<string, object>> change)
    {
        var current = await host.SendAsync(HttpMethod.Get, $"/api/app/provider/{provider}/provider-for-update");
        var body = current.EnumerateObject().ToDictionary(p => p.Name, p => (object)p.Value);
        change(current, body);
        return await host.SendAsync(HttpMethod.Put, $"/api/app/provider/{provider}", body);
    }

    /// <summary>
    /// A full update of the setup's first service keeping its codes and setting name and group;
    /// serviceType 1 and isActive true are sent fixed.
    /// </summary>
    private Task UpdateServiceAsync(PlanSetup s, string name, Guid group)
        => host.SendAsync(HttpMethod.Put, $"/api/app/service-service/{s.Services[0]}", new { code = $"A{s.Prefix}", hisCode = $"HA{s.Prefix}", name, isActive = true, serviceType = 1, serviceGroupId = group });

    [Fact]
    public async Task Renaming_a_currency_a_branch_a_provider_a_price_list_or_a_plan_reaches_the_plans_and_branches_that_hold_them()
    {
        var s = await host.CreatePlanAsync();
        // The branch's default coverage points at the setup's provider and plan, so the provider
        // and plan renames can be checked on it.
        var branch = await host.CreateAsync("branch", new { code = $"D{s.Prefix}", name = s.Prefix, isActive = true, latitude = 30, longitude = 31, pacsRouterAEtitle = "AE",
            defaultProviderId = s.Provider, defaultCoveragePlanId = s.Plan });
        // A room in the setup's first branch, to see the branch rename reach the room.
        var room = await host.CreateAsync("room", ModalityJobs.RoomBody($"{s.Prefix} Room", s.Branches[0]));

        await host.SendAsync(HttpMethod.Put, $"/api/app/currency/{s.Currency}", new { code = s.Prefix, name = "Euro", isActive = true });
        await host.SendAsync(HttpMethod.Put, $"/api/app/branch/{s.Branches[0]}", BranchTests.BranchBody($"{s.Prefix} Renamed", BranchTests.AllDays("08:00", "20:00")));
        await UpdateProviderAsync(s.Provider, (_, body) => body["name"] = "Renamed provider");
        await host.SendAsync(HttpMethod.Put, $"/api/app/main-price-list/{s.Parent}", new { code = "RP", name = "Renamed list", activeStatus = true });
        await host.SendAsync(HttpMethod.Put, $"/api/app/coverage-plan/{s.Plan}", CoveragePlanJobs.PlanBody(s, "Renamed plan"));

        // Each rename is checked on a copy held elsewhere: the plan's currency, provider, parent
        // list name and allowed branch, the room's branch, and the branch's default coverage.
        var plan = await PlanAsync(s.Plan);
        Assert.Equal(("Euro", "Renamed provider", "Renamed list"), (plan.GetProperty("currency").GetProperty("name").GetString(),
            plan.GetProperty("insuranceProvider").GetProperty("name").GetString(), plan.GetProperty("parentCoveragePlan").GetProperty("priceListName").GetString()));
        Assert.Contains(plan.GetProperty("allowedBranches").EnumerateArray(), b => b.GetProperty("branchName").GetString() == $"{s.Prefix} Renamed");
        Assert.Equal($"{s.Prefix} Renamed", (await host.SendAsync(HttpMethod.Get, $"/api/app/room/{room}")).GetProperty("branch").GetProperty("branchName").GetString());
        var coverage = (await host.SendAsync(HttpMethod.Get, $"/api/app/branch/{branch}")).GetProperty("defaultCoverage");
        Assert.Equal(("Renamed provider", "Renamed plan"), (coverage.GetProperty("providerName").GetString(), coverage.GetProperty("coveragePlanName").GetString()));
    }

    [Fact]
    public async Task A_providers_required_documents_reach_its_plans_that_inherit_them()
    {
        // This plan inherits the provider's required documents; the second, built from the same
        // setup without the flag, keeps its own.
        var s = await host.CreatePlanAsync(body => body["inheritProviderRequiredDocument"] = true);
        var other = await host.CreateAsync("coverage-plan", CoveragePlanJobs.PlanBody(s, $"Own documents {s.Prefix}"));
        var typeId = await host.InUnitOfWorkAsync(async services =>
            (await services.GetRequiredService<IRepository<AdditionalInfoTypeEntity, Guid>>().InsertAsync(AdditionalInfoTypeEntity.Create(Guid.NewGuid(), "Tax Number"))).Id);

        await UpdateProviderAsync(s.Provider, (_, body) =>
        {
            body["suspendJobOrder"] = true;
            body["documents"] = new[] { new { text = "Referral", required = true, document = "referral.pdf" } };
            body["additionalInfo"] = new[] { new { additionalInfoTypeId = typeId, additionalInfoValue = "1" } };
        });

        var plan = await PlanAsync(s.Plan);
        Assert.True(plan.GetProperty("suspendJobOrder").GetBoolean());
        // The inheriting plan lists approval.docx and Referral, while the other plan still lists
        // approval.docx and Card, untouched by the provider change.
        Assert.Equal(["approval.docx", "Referral"], plan.GetProperty("documents").EnumerateArray().Select(d => d.GetProperty("text").GetString()).Order());
        Assert.Equal(["approval.docx", "Card"], (await PlanAsync(other)).GetProperty("documents").EnumerateArray().Select(d => d.GetProperty("text").GetString()).Order());

        await UpdateProviderAsync(s.Provider, (_, body) =>
        {
            body["documents"] = new[] { new { text = "Passport", required = true, document = "passport.pdf" } };
            // Additional info is cleared in the same update that swaps Referral for Passport, and
            // the plan follows the swap.
            body["additionalInfo"] = null;
        });
        Assert.Equal(["approval.docx", "Passport"], (await PlanAsync(s.Plan)).GetProperty("documents").EnumerateArray().Select(d => d.GetProperty("text").GetString()).Order());
    }

    [Fact]
    public async Task Deleting_a_provider_deletes_its_plans_and_their_services()
    {
        var s = await host.CreatePlanAsync();

        await host.SendAsync(HttpMethod.Delete, $"/api/app/provider/{s.Provider}");

        // The plan answers 404 once its provider is gone, and none of its plan services remain.
        Assert.Equal(404, (await host.SendRawAsync(HttpMethod.Get, $"/api/app/coverage-plan/{s.Plan}")).Status);
        Assert.Empty(await host.PlanServicesAsync(s.Plan));
    }

    [Fact]
    public async Task Price_list_service_changes_reach_the_unlocked_plans_built_on_the_list()
    {
        var s = await host.CreatePlanAsync();
        var locked = await LockedPlanOnSameListsAsync(s);
        // An extra service D in the setup's group, put on the parent list at 100 below.
        var extra = await host.CreateServiceAsync(s.Prefix, "D", s.Group);

        await host.AddToListAsync(s.Parent, extra, 100);
        await host.SendAsync(HttpMethod.Put, $"{PriceListApi}/{await PriceListServiceIdAsync(s.Parent, s.Services[0])}?newPrice=200&newDeposit=5&newReferencePrice=200");
        await host.SendAsync(HttpMethod.Delete, $"{PriceListApi}/{await PriceListServiceIdAsync(s.Complementary, s.Services[2])}");
        await host.SendAsync(HttpMethod.Post, $"{PriceListApi}/{s.Parent}/raise-main-price-list-services-price?raisePercentage=10");
        await host.SendAsync(HttpMethod.Post, $"{PriceListApi}/{s.Parent}/discount-main-price-list-services-price?discountPercentage=50");

        // D is listed at 100, raised 10% to 110, halved to 55, and shows as 60.5 (10% above the
        // list, like the locked plan's 110 for A), with 80% covered (48.4) and 12.1 left. A, set
        // to 200, and B both end at 110 on the list and 121 on the plan. C, removed from the
        // complementary list, is gone.
        Assert.Equal([($"A {s.Prefix}", 121m, 96.8m, 24.2m), ($"B {s.Prefix}", 121m, 96.8m, 24.2m), ($"D {s.Prefix}", 60.5m, 48.4m, 12.1m)], await host.PlanServicesAsync(s.Plan));
        // The locked plan keeps its first prices through all five list changes.
        Assert.Equal([110m, 220m, 320m], (await host.PlanServicesAsync(locked)).Select(r => r.Price));
        // After the initial Services added, each change logs one entry; the raise and the discount
        // each log Services updated.
        Assert.Equal(["Services added", "Service added", "Service updated", "Service removed", "Services updated", "Services updated"], await host.PlanLogAsync(s.Plan));
    }

    [Fact]
    public async Task Uploading_a_price_list_rebuilds_the_unlocked_plans_built_on_it()
    {
        var s = await host.CreatePlanAsync();
        var locked = await LockedPlanOnSameListsAsync(s);
        var workbook = await host.ExportAsync($"{PriceListApi}/export", new { mainPriceListId = s.Parent });
        var sheet = workbook.GetSheetAt(0);
        // Rows 1 and 2 hold the parent list's two services under the header; the row whose second
        // column is A gets 150 in the third column.
        Enumerable.Range(1, 2).Select(sheet.GetRow).Single(r => r.GetCell(1).StringCellValue == $"A {s.Prefix}").GetCell(2).SetCellValue(150);

        await host.UploadAsync($"{PriceListApi}/upload", workbook);

        // 150 on the list shows as 165 on the unlocked plan, 10% above, while B and C keep 220 and
        // 320; the upload logs a removal, then an addition.
        Assert.Equal([165m, 220m, 320m], (await host.PlanServicesAsync(s.Plan)).Select(r => r.Price));
        Assert.Equal([110m, 220m, 320m], (await host.PlanServicesAsync(locked)).Select(r => r.Price));
        Assert.Equal(["Services removed", "Services added"], (await host.PlanLogAsync(s.Plan))[^2..]);
    }

    [Fact]
    public async Task Updating_a_service_renames_it_on_its_modality_services_price_list_services_and_plan_services()
    {
        var s = await host.CreatePlanAsync();
        var place = await host.CreatePlaceAsync();
        // A modality service on a new modality refers to the first service, so the rename can be
        // checked there too.
        var modalityService = await host.CreateAsync("modality-service", new { modalityId = await host.CreateModalityAsync(place, "M"), serviceId = s.Services[0], active = true, timeConsumed = 15 });

        await UpdateServiceAsync(s, $"Renamed {s.Prefix}", s.Group);

        Assert.Equal($"Renamed {s.Prefix}", (await host.SendAsync(HttpMethod.Get, $"/api/app/modality-service/{modalityService}")).GetProperty("serviceName").GetString());
        Assert.Equal($"Renamed {s.Prefix}", (await host.SendAsync(HttpMethod.Get, $"{PriceListApi}/{await PriceListServiceIdAsync(s.Parent, s.Services[0])}")).GetProperty("serviceName").GetString());
        // The renamed service now sorts last in the plan services and keeps its price of 110.
        Assert.Equal(($"Renamed {s.Prefix}", 110m), ((await host.PlanServicesAsync(s.Plan))[^1].Name, (await host.PlanServicesAsync(s.Plan))[^1].Price));
        // A ServiceChangedDistributedEto naming the service id must appear in the captured log
        // lines.
        Assert.Contains(host.Logs, l => l.Contains("ServiceChangedDistributedEto") && l.Contains(s.Services[0].ToString()));
    }

    [Fact]
    public async Task Moving_a_service_to_another_group_reprices_its_plan_services_by_that_groups_terms()
    {
        var s = await host.CreatePlanAsync();
        var group = await host.CreateAsync("service-group", new { code = $"G{s.Prefix}", name = $"G{s.Prefix}", isActive = true });
        var body = CoveragePlanJobs.PlanBody(s, $"Plan {s.Prefix}");
        // The plan's parent list gets a rule for the new group: a 50% increase with 100% coverage.
        body["parentCoveragePlan"] = CoveragePlanJobs.PriceList(s.Parent, true, 80, 10, [new { serviceGroupId = group, isIncrease = true, coveragePercentage = 100, percentage = 50, fixedPrice = 0 }]);
        await host.SendAsync(HttpMethod.Put, $"/api/app/coverage-plan/{s.Plan}", body);

        await UpdateServiceAsync(s, $"A {s.Prefix}", group);

        // Moved into the group, A's list price of 100 is raised 50% to 150 and fully covered, so
        // the patient pays 0; B stays at 220 with 80% covered.
        Assert.Equal([($"A {s.Prefix}", 150m, 150m, 0m), ($"B {s.Prefix}", 220m, 176m, 44m), ($"C {s.Prefix}", 320m, 160m, 160m)], await host.PlanServicesAsync(s.Plan));
        Assert.Equal("Services updated", (await host.PlanLogAsync(s.Plan))[^1]);
    }
}
