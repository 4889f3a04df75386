/*
 * Integration tests for the coverage-plan HTTP API, with CoveragePlanJobs as the shared setup.
 * CreatePlanAsync creates a service group, three services, two price lists, a provider, a currency
 * and two branches, all under one new prefix, and then posts a plan that uses the first list as
 * its parent and the second as its complementary list. The tests read each plan's per-service
 * prices and its action log back through PlanServicesAsync and PlanLogAsync. Every expected price
 * derives from the list prices set there: 100 and 200 on the parent list, 300 and 400 on the
 * complementary list. Each test builds its own plans and asserts only on ids and names that carry
 * its prefix.
 */
using NPOI.XSSF.UserModel;

namespace Melteria.Masterdata.Tests;

/// <summary>
/// Ids of everything CreatePlanAsync creates. Services holds A, B and C in that order, so
/// Services[2] is C, which is priced only on the complementary list.
/// </summary>
public record PlanSetup(string Prefix, Guid Plan, Guid Provider, Guid Currency, Guid[] Branches, Guid Group, Guid[] Services, Guid Parent, Guid Complementary);

public static class CoveragePlanJobs
{
    /// <summary>
    /// The prefix is appended to the code, the HIS code and the name, so a service named "A
    /// {prefix}" has HIS code "HA{prefix}". Every service joins the given group.
    /// </summary>
    public static Task<Guid> CreateServiceAsync(this HostFixture host, string prefix, string code, Guid group)
        => host.CreateAsync("service-service", new { code = $"{code}{prefix}", hisCode = $"H{code}{prefix}", name = $"{code} {prefix}", isActive = true, serviceType = 1, serviceGroupId = group });

    /// <summary>
    /// Both the service price and the reference price get the same value, so each list entry
    /// carries a single price.
    /// </summary>
    public static Task<Guid> AddToListAsync(this HostFixture host, Guid priceList, Guid service, decimal price)
        => host.CreateAsync("main-price-list-service", new { mainPriceListId = priceList, serviceId = service, servicePrice = price, serviceReferencePrice = price, deposit = 5 });

    /// <summary>
    /// The maximumServicesNumber of 7 set here is what the first test reads back from the plan.
    /// </summary>
    public static Dictionary<string, object> ProviderBody(string name) => new()
    {
        ["code"] = name, ["name"] = name, ["phoneNumber"] = "+201001234567", ["paymentType"] = 2, ["isActive"] = true, ["maximumServicesNumber"] = 7,
        ["contractStartDate"] = "2025-01-01", ["contractExpireDate"] = "2026-01-01", ["address"] = new { cityName = "Dokki", countryName = "Egypt" },
    };

    /// <summary>
    /// isIncrease decides whether percentage raises or lowers the list price, and coverage is the
    /// share of that price the insurer pays. For example, (true, 80, 10) on a price of 100 gives
    /// 110, of which 88 is covered and 22 is left to the patient.
    /// </summary>
    public static object PriceList(Guid id, bool isIncrease, decimal coverage, decimal percentage, object[] serviceGroups = null)
        => new { priceListId = id, isIncrease, coveragePercentage = coverage, percentage, serviceGroups = serviceGroups ?? [] };

    /// <summary>
    /// The parent list is raised by 10% with 80% coverage, and the complementary list is lowered by
    /// 20% with 50% coverage. The tests' expected prices rest on these four numbers.
    /// </summary>
    public static Dictionary<string, object> PlanBody(PlanSetup s, string name) => new()
    {
        ["code"] = name, ["name"] = name, ["active"] = true, ["isDefault"] = true, ["priority"] = 1, ["providerId"] = s.Provider, ["currencyId"] = s.Currency,
        ["branchIds"] = s.Branches, ["providerCategoryId"] = s.Group,
        ["parentCoveragePlan"] = PriceList(s.Parent, true, 80, 10), ["complementaryCoveragePlan"] = PriceList(s.Complementary, false, 50, 20),
        ["documents"] = new[] { new { providerId = s.Provider, text = "Card", description = "Insurance card", required = true, document = "card.pdf" } },
        ["priceApprovalTemplate"] = new { fileId = Guid.NewGuid(), fileName = "approval.docx" }, ["enforcePriceApproval"] = true,
    };

    /// <summary>
    /// change runs on the request body just before the POST. Callers use it to add fields such as
    /// lockSynchronization.
    /// </summary>
    public static async Task<PlanSetup> CreatePlanAsync(this HostFixture host, Action<Dictionary<string, object>> change = null)
    {
        // Every code and name created below embeds this prefix, and the tests filter and assert on
        // it.
        var prefix = HostFixture.Unique();
        var group = await host.CreateAsync("service-group", new { code = prefix, name = prefix, isActive = true });
        var services = new[] { await host.CreateServiceAsync(prefix, "A", group), await host.CreateServiceAsync(prefix, "B", group), await host.CreateServiceAsync(prefix, "C", group) };
        var parent = await host.CreateAsync("main-price-list", new { code = $"P{prefix}", name = $"Parent {prefix}", activeStatus = true });
        var complementary = await host.CreateAsync("main-price-list", new { code = $"C{prefix}", name = $"Complementary {prefix}", activeStatus = true });
        // B is on both lists: 200 on the parent and 300 on the complementary. The plan prices B
        // from the parent list (220), so the parent list takes precedence over the complementary
        // one.
        await host.AddToListAsync(parent, services[0], 100);
        await host.AddToListAsync(parent, services[1], 200);
        await host.AddToListAsync(complementary, services[1], 300);
        await host.AddToListAsync(complementary, services[2], 400);
        // PlanBody needs the provider, currency, branch and list ids, so the record is built
        // before the plan exists. The plan id is set by the with-expression once the plan has been
        // created.
        var setup = new PlanSetup(prefix, Guid.Empty, await host.CreateAsync("provider", ProviderBody($"Provider {prefix}")),
            await host.CreateAsync("currency", new { code = prefix, name = $"Pound {prefix}", isActive = true }),
            [await host.CreateAsync("branch", BranchTests.BranchBody($"{prefix} 1", BranchTests.AllDays("08:00", "20:00"))),
                await host.CreateAsync("branch", BranchTests.BranchBody($"{prefix} 2"))],
            group, services, parent, complementary);
        var body = PlanBody(setup, $"Plan {prefix}");
        // The change callback runs after PlanBody, so its edits override or add to the default
        // fields.
        change?.Invoke(body);
        return setup with { Plan = await host.CreateAsync("coverage-plan", body) };
    }

    /// <summary>
    /// Sorting by serviceName returns the rows in the order A, B, C, D, which the tuple-list
    /// assertions depend on. Price, Coverage and Patient come from servicePrice,
    /// insuranceCoveragePrice and patientPrice.
    /// </summary>
    public static async Task<List<(string Name, decimal Price, decimal Coverage, decimal Patient)>> PlanServicesAsync(this HostFixture host, Guid plan)
        => (await host.SendAsync(HttpMethod.Get, $"/api/app/coverage-plan-service?CoveragePlanId={plan}&Sorting=serviceName&MaxResultCount=100"))
            .GetProperty("items").EnumerateArray().Select(s => (s.GetProperty("serviceName").GetString()!, s.GetProperty("servicePrice").GetDecimal(),
                s.GetProperty("insuranceCoveragePrice").GetDecimal(), s.GetProperty("patientPrice").GetDecimal())).ToList();

    /// <summary>
    /// Sorting by CreationTime returns the log descriptions in the order the actions happened, so
    /// tests can compare the whole sequence.
    /// </summary>
    public static async Task<List<string>> PlanLogAsync(this HostFixture host, Guid plan)
        => (await host.SendAsync(HttpMethod.Get, $"/api/app/coverage-plan/coverage-plan-log-list?CoveragePlanId={plan}&Sorting=CreationTime&MaxResultCount=100"))
            .GetProperty("items").EnumerateArray().Select(l => l.GetProperty("actionDescription").GetString()).ToList();
}

[Collection(nameof(HostCollection))]
public class CoveragePlanTests(HostFixture host)
{
    private const string Api = "/api/app/coverage-plan";

    private Task<JsonElement> GetAsync(string path) => host.SendAsync(HttpMethod.Get, $"{Api}/{path}");

    /// <summary>
    /// Pulls the id of each element, which lets the assertions compare result lists with the
    /// expected plan ids.
    /// </summary>
    private static IEnumerable<Guid> Ids(JsonElement items) => items.EnumerateArray().Select(i => i.GetProperty("id").GetGuid());

    private Task<XSSFWorkbook> ExportAsync(Guid plan) => host.ExportAsync($"{Api}/{plan}/export-coverage-plan");

    /// <summary>
    /// UploadRawAsync returns the status together with the body, so the tests can check refusals
    /// such as 403 as well as successes.
    /// </summary>
    private Task<(int Status, JsonElement Body)> UploadAsync(XSSFWorkbook workbook) => host.UploadRawAsync($"{Api}/upload", workbook);

    [Fact]
    public async Task A_plan_is_built_from_its_parent_and_complementary_lists_and_read_back()
    {
        var s = await host.CreatePlanAsync();

        var plan = await GetAsync($"{s.Plan}");
        Assert.Equal(($"Provider {s.Prefix}", $"Pound {s.Prefix}", $"Parent {s.Prefix}", 7), (plan.GetProperty("insuranceProvider").GetProperty("name").GetString(),
            plan.GetProperty("currency").GetProperty("name").GetString(), plan.GetProperty("parentCoveragePlan").GetProperty("priceListName").GetString(),
            plan.GetProperty("maximumServicesNumber").GetInt32()));
        // Derived from PlanBody: A is 100 × 1.10 = 110 (88 covered, 22 patient), and B is 200 ×
        // 1.10 = 220 (176, 44). C exists only on the complementary list: 400 × 0.80 = 320, with
        // 50% coverage giving 160 and 160.
        Assert.Equal([($"A {s.Prefix}", 110m, 88m, 22m), ($"B {s.Prefix}", 220m, 176m, 44m), ($"C {s.Prefix}", 320m, 160m, 160m)], await host.PlanServicesAsync(s.Plan));
        // Creating the plan writes a single log entry.
        Assert.Equal(["Services added"], await host.PlanLogAsync(s.Plan));
    }

    [Fact]
    public async Task Get_for_update_leaves_out_the_price_approval_document_and_the_list_filters_by_provider_and_name()
    {
        var s = await host.CreatePlanAsync();

        var forUpdate = await GetAsync($"{s.Plan}/for-update");
        // The documents array holds only the Card document, while the price approval template
        // comes back under its own property.
        Assert.Equal("Card", Assert.Single(forUpdate.GetProperty("documents").EnumerateArray()).GetProperty("text").GetString());
        Assert.Equal("approval.docx", forUpdate.GetProperty("priceApprovalTemplate").GetProperty("fileName").GetString());
        Assert.Equal(s.Branches.Order(), forUpdate.GetProperty("branchIds").EnumerateArray().Select(b => b.GetGuid()).Order());
        // Name=Plan is a partial match on "Plan {prefix}". The provider and currency filters
        // narrow the page down to this test's plan.
        var page = await host.SendAsync(HttpMethod.Get, $"{Api}?ProviderId={s.Provider}&Name=Plan&CurrencyId={s.Currency}&Sorting=Name");
        Assert.Equal([s.Plan], Ids(page.GetProperty("items")));
        Assert.Empty(Ids((await host.SendAsync(HttpMethod.Get, $"{Api}?ProviderId={s.Provider}&Name=Other")).GetProperty("items")));
    }

    [Fact]
    public async Task Update_reprices_from_the_list_prices_and_new_price_lists_rebuild_the_services()
    {
        var s = await host.CreatePlanAsync();
        var body = CoveragePlanJobs.PlanBody(s, "Renamed");
        // Switching the parent list to a decrease of 10% gives A 90 and B 180. C keeps 320 from
        // the unchanged complementary list.
        body["parentCoveragePlan"] = CoveragePlanJobs.PriceList(s.Parent, false, 80, 10);
        await host.SendAsync(HttpMethod.Put, $"{Api}/{s.Plan}", body);
        Assert.Equal([90m, 180m, 320m], (await host.PlanServicesAsync(s.Plan)).Select(r => r.Price));
        // A 50% increase on the parent list gives A 150 and B 300, again with C unchanged at 320.
        body["parentCoveragePlan"] = CoveragePlanJobs.PriceList(s.Parent, true, 90, 50);

        var updated = await host.SendAsync(HttpMethod.Put, $"{Api}/{s.Plan}", body);
        var repriced = await host.PlanServicesAsync(s.Plan);
        (body["parentCoveragePlan"], body["complementaryCoveragePlan"]) = (body["complementaryCoveragePlan"], body["parentCoveragePlan"]);
        // Sent after parent and complementary have been swapped. The former complementary list
        // (lower by 20%, 50% coverage) now has precedence, so B becomes 300 × 0.8 = 240, split
        // 120/120. A comes only from the former parent (raise by 50%, 90% coverage), giving 150,
        // of which 135 is covered and 15 falls to the patient.
        await host.SendAsync(HttpMethod.Put, $"{Api}/{s.Plan}", body);

        Assert.Equal("Renamed", updated.GetProperty("name").GetString());
        Assert.Equal([150m, 300m, 320m], repriced.Select(r => r.Price));
        Assert.Equal([($"A {s.Prefix}", 150m, 135m, 15m), ($"B {s.Prefix}", 240m, 120m, 120m), ($"C {s.Prefix}", 320m, 160m, 160m)], await host.PlanServicesAsync(s.Plan));
        // The first two updates each log "Services updated". The swap of lists logs a removal
        // followed by an addition, which shows the services were rebuilt rather than repriced.
        Assert.Equal(["Services added", "Services updated", "Services updated", "Services removed", "Services added"], await host.PlanLogAsync(s.Plan));
    }

    [Fact]
    public async Task Price_lists_out_of_order_or_a_template_that_is_no_docx_are_refused()
    {
        var s = await host.CreatePlanAsync();
        var body = CoveragePlanJobs.PlanBody(s, "Wrong");
        // A last complementary list without a complementary list breaks the required order:
        // parent, then complementary, then last complementary.
        body["complementaryCoveragePlan"] = null;
        body["lastComplementaryCoveragePlan"] = CoveragePlanJobs.PriceList(s.Complementary, false, 50, 20);
        const string message = "The price lists are not in a valid order: a complementary price list needs a parent price list, and a last complementary price list a complementary one.";

        // Create and update report the same rule differently. Create answers 403 with
        // error.message, while update puts the text in errors[0].
        var (status, created) = await host.SendRawAsync(HttpMethod.Post, Api, body);
        var (_, updated) = await host.SendRawAsync(HttpMethod.Put, $"{Api}/{s.Plan}", body);

        Assert.Equal((403, message), (status, created.GetProperty("error").GetProperty("message").GetString()));
        Assert.Equal(message, updated.GetProperty("errors")[0].GetString());
        (body["parentCoveragePlan"], body["complementaryCoveragePlan"], body["lastComplementaryCoveragePlan"]) = (null, body["lastComplementaryCoveragePlan"], null);
        // Still refused: the lists have moved up one slot, but a complementary list without a
        // parent is just as invalid.
        Assert.Equal(message, (await host.SendRawAsync(HttpMethod.Post, Api, body)).Body.GetProperty("error").GetProperty("message").GetString());
        // A template whose file name does not end in .docx is reported under validationErrors, not
        // as the plain error message.
        body["priceApprovalTemplate"] = new { fileId = Guid.NewGuid(), fileName = "approval.pdf" };
        var (_, template) = await host.SendRawAsync(HttpMethod.Post, Api, body);
        Assert.Equal("The price approval template must be a .docx file.", template.GetProperty("error").GetProperty("validationErrors")[0].GetProperty("message").GetString());
    }

    [Fact]
    public async Task A_deactivated_plan_is_no_longer_the_providers_default_nor_in_its_active_lists()
    {
        var s = await host.CreatePlanAsync();
        var url = $"{Api}/{s.Plan}/toggle-coverage-plan-activation";

        // A newly created plan is the provider's default, because PlanBody sets isDefault and
        // active.
        Assert.Equal(s.Plan, (await GetAsync($"provider-default-coverage-plan?providerId={s.Provider}")).GetGuid());
        Assert.False((await host.SendAsync(HttpMethod.Post, $"{url}?isActive=false")).GetProperty("active").GetBoolean());
        // Once the plan is deactivated, the default lookup answers a JSON null, and none of the
        // provider's active lists below include the plan.
        Assert.Equal(JsonValueKind.Null, (await GetAsync($"provider-default-coverage-plan?providerId={s.Provider}")).ValueKind);
        Assert.Empty(Ids(await GetAsync($"provider-coverage-plans-select-two-list?providerId={s.Provider}")));
        Assert.Empty(Ids(await host.SendAsync(HttpMethod.Post, $"{Api}/search-by-provider-id-aod-and-active?providerId={s.Provider}")));
        Assert.Empty(Ids((await GetAsync($"active-coverage-plans-select-list?providerId={s.Provider}")).GetProperty("results")));
        Assert.True((await host.SendAsync(HttpMethod.Post, $"{url}?isActive=true")).GetProperty("active").GetBoolean());
        // Toggling activation logs a CoveragePlanChangedDistributedEto carrying the plan id.
        Assert.Contains(host.Logs, l => l.Contains("CoveragePlanChangedDistributedEto") && l.Contains(s.Plan.ToString()));
    }

    [Fact]
    public async Task Branches_and_documents_are_listed_with_the_price_approval_template()
    {
        var s = await host.CreatePlanAsync();

        var branches = await GetAsync($"coverage-plan-branches?coveragePlanId={s.Plan}");
        var documents = await GetAsync($"coverage-plan-document-list?ids={s.Plan}");
        // Unlike for-update, this list merges the price approval template into the documents,
        // flagged by isPriceApproval.
        var approval = documents.EnumerateArray().Single(d => d.GetProperty("isPriceApproval").GetBoolean());

        Assert.Equal(s.Branches.Order(), branches.EnumerateArray().Select(b => b.GetProperty("branchId").GetGuid()).Order());
        // Two entries: the approval document's text is its file name, and the other is the Card
        // document.
        Assert.Equal(["approval.docx", "Card"], documents.EnumerateArray().Select(d => d.GetProperty("text").GetString()).Order());
        Assert.True(approval.GetProperty("enforcePriceApproval").GetBoolean());
        Assert.Equal("approval.docx", approval.GetProperty("priceApprovalTemplate").GetProperty("fileName").GetString());
        Assert.Equal(2, (await GetAsync($"documents?ids={s.Plan}")).GetArrayLength());
        // Calling documents with no ids is refused with this error text.
        Assert.Equal("Invalid ids", (await host.SendRawAsync(HttpMethod.Get, $"{Api}/documents")).Body.GetProperty("errors")[0].GetString());
    }

    [Fact]
    public async Task Select_lists_and_autocompletes_find_the_plan_by_provider_service_category_and_term()
    {
        var s = await host.CreatePlanAsync();
        // Services[2] is C, which is priced only on the complementary list, so these lookups also
        // cover services that come from that list. The %20 is an encoded space.
        var (provider, service, term) = ($"providerId={s.Provider}", $"serviceId={s.Services[2]}", $"term=plan%20{s.Prefix}");

        // The plan must be the single result of each of these GET lookups, whether it is found by
        // provider, service, provider category, or a term such as "Plan" or "plan {prefix}".
        foreach (var path in new[] { $"coverage-plan-names-by-service-id?{provider}&{service}", $"select-two-list-by-provider-and-service?{provider}&{service}",
                     $"provider-coverage-plan-names-for-auto-complete?{provider}&term=Plan", $"coverage-plan-select-two-by-term?{term}",
                     $"coverage-plan-select-two-by-term-and-service?{provider}&{term}&{service}", $"active-coverage-plans-select-list?{provider}&term=Plan",
                     $"coverage-plan-names-by-provider-category-id?providerCategoryId={s.Group}", $"select-two-list-by-provider-category?providerCategoryId={s.Group}" })
        {
            Assert.Equal([s.Plan], Ids((await GetAsync(path)).GetProperty("results")));
        }
        // The term PLAN in upper case still matches "Plan {prefix}".
        Assert.Equal([s.Plan], Ids((await host.SendAsync(HttpMethod.Post, $"{Api}/search-by-provider-id-aod-select-two?{provider}&term=PLAN")).GetProperty("results")));
        Assert.Equal([s.Plan], Ids(await GetAsync($"provider-coverage-plans-select-two-list?{provider}")));
        // A new random service id is on no price list, so the lookup by provider and service finds
        // nothing.
        Assert.Empty(Ids((await GetAsync($"select-two-list-by-provider-and-service?{provider}&serviceId={Guid.NewGuid()}")).GetProperty("results")));
    }

    [Fact]
    public async Task Delete_and_delete_many_remove_the_plans_and_their_services()
    {
        var first = await host.CreatePlanAsync();
        var second = await host.CreatePlanAsync();
        var third = await host.CreatePlanAsync();

        await host.SendAsync(HttpMethod.Delete, $"{Api}/{first.Plan}");
        // The ids parameter is repeated once per plan so that one call deletes both plans.
        await host.SendAsync(HttpMethod.Delete, $"{Api}/many?ids={second.Plan}&ids={third.Plan}");

        foreach (var plan in new[] { first.Plan, second.Plan, third.Plan })
        {
            // After deletion, the plan itself answers 404 and its service rows are gone as well.
            Assert.Equal(404, (await host.SendRawAsync(HttpMethod.Get, $"{Api}/{plan}")).Status);
            Assert.Empty(await host.PlanServicesAsync(plan));
        }
        Assert.Contains(host.Logs, l => l.Contains("CoveragePlanChangedDistributedEto") && l.Contains(first.Plan.ToString()));
    }

    [Fact]
    public async Task An_unlocked_plan_exports_one_sheet_per_price_list()
    {
        var s = await host.CreatePlanAsync();

        var workbook = await ExportAsync(s.Plan);

        // An unlocked plan always exports three sheets, one for each price-list slot, even when
        // the last complementary slot is empty.
        Assert.Equal(["Parent Price List", "Complementary Price List", "Last Complementary Price List"], Enumerable.Range(0, 3).Select(i => workbook.GetSheetName(i)));
        Assert.Equal(["Insurance Provider Name", "Coverage Plan Name", "Coverage Percentage", "Price List Name", "Percentage", "Service Name", "Patient Price", "Coverage Price", "Service HIS Code"],
            workbook.GetSheetAt(0).GetRow(0).Cells.Select(c => c.StringCellValue));
        // Rows after the header: the parent sheet has 2 (A and B), the complementary sheet has 1
        // (only C, because B is taken from the parent), and the last sheet has none.
        Assert.Equal([2, 1, 0], Enumerable.Range(0, 3).Select(i => workbook.GetSheetAt(i).LastRowNum));
        // Column 5 is Service Name and column 6 is Patient Price. C's 160 is half of 320.
        Assert.Equal(($"C {s.Prefix}", "160"), (workbook.GetSheetAt(1).GetRow(1).GetCell(5).StringCellValue, workbook.GetSheetAt(1).GetRow(1).GetCell(6).StringCellValue));
    }

    [Fact]
    public async Task A_locked_plan_exports_its_services_and_takes_a_changed_sheet_back()
    {
        // lockSynchronization changes the export to one sheet of the plan's services, which the
        // upload accepts back.
        var s = await host.CreatePlanAsync(body => body["lockSynchronization"] = true);
        // D is in the group but on neither list, so the plan has no row for it until the uploaded
        // sheet adds one.
        var extra = await host.CreateServiceAsync(s.Prefix, "D", s.Group);
        var workbook = await ExportAsync(s.Plan);
        var sheet = workbook.GetSheetAt(0);
        // In the locked layout, column 3 is the service name and column 4 is the patient price.
        // Rows 1 to 3 are A, B and C in some order, so A's row is found by its name.
        Enumerable.Range(1, 3).Select(sheet.GetRow).Single(r => r.GetCell(3).StringCellValue == $"A {s.Prefix}").GetCell(4).SetCellValue("12");
        // Row 4 follows the three exported service rows, so the loop below appends D as a new row.
        var row = sheet.GetRow(4);
        // Cells 0 to 7 in order: provider, plan, coverage percentage 60, service D, patient 40,
        // coverage 60, D's HIS code (built like CreateServiceAsync's), and the provider service
        // code X-1.
        foreach (var (column, value) in new[] { $"Provider {s.Prefix}", $"Plan {s.Prefix}", "60", $"D {s.Prefix}", "40", "60", $"HD{s.Prefix}", "X-1" }.Select((v, i) => (i, v)))
        {
            row.CreateCell(column).SetCellValue(value);
        }

        var (status, result) = await UploadAsync(workbook);

        Assert.Equal((200, true), (status, result.GetProperty("isSuccess").GetBoolean()));
        Assert.Equal(["Coverage Plan Services", "Services"], [workbook.GetSheetName(0), workbook.GetSheetName(1)]);
        // The price is rebuilt as coverage plus patient: A keeps coverage 88, takes patient 12
        // from the sheet and gets a price of 100. D gets 60 + 40 = 100. B and C are left as they
        // were.
        Assert.Equal([($"A {s.Prefix}", 100m, 88m, 12m), ($"B {s.Prefix}", 220m, 176m, 44m), ($"C {s.Prefix}", 320m, 160m, 160m), ($"D {s.Prefix}", 100m, 60m, 40m)],
            await host.PlanServicesAsync(s.Plan));
        // The service's id and the plan's id find D's new row, which carries the provider service
        // code taken from cell 7.
        var added = await host.SendAsync(HttpMethod.Get, $"/api/app/coverage-plan-service/by-service-and-coverage-plan-id?serviceId={extra}&coveraegPlanId={s.Plan}");
        Assert.Equal("X-1", added.GetProperty("providerServiceCode").GetString());
        Assert.Equal("Services updated", (await host.PlanLogAsync(s.Plan))[^1]);
    }

    [Fact]
    public async Task An_upload_naming_two_providers_is_refused_and_nothing_changes()
    {
        var s = await host.CreatePlanAsync(body => body["lockSynchronization"] = true);
        var workbook = await ExportAsync(s.Plan);
        workbook.GetSheetAt(0).GetRow(1).GetCell(4).SetCellValue("1");
        // Row 2 now names a different provider from row 1. The whole upload is refused, so the
        // patient-price edit in row 1 is not applied either.
        workbook.GetSheetAt(0).GetRow(2).GetCell(0).SetCellValue("Someone else");

        var (status, result) = await UploadAsync(workbook);

        Assert.Equal(403, status);
        Assert.Equal($"The sheet names more than one insurance provider: Provider {s.Prefix}, Someone else.", result.GetProperty("error").GetProperty("message").GetString());
        // The first service by name is A, whose patient price is still the 22 set at creation.
        Assert.Equal(22m, (await host.PlanServicesAsync(s.Plan))[0].Patient);
    }

    [Fact]
    public async Task An_upload_without_the_service_id_column_is_refused_with_its_row_errors()
    {
        var s = await host.CreatePlanAsync(body => body["lockSynchronization"] = true);
        var workbook = await ExportAsync(s.Plan);
        var header = workbook.GetSheetAt(0).GetRow(0);
        // Drops the last header cell. The refusal below reports each data row, starting at row 2,
        // as lacking a ServiceName.
        header.RemoveCell(header.GetCell(header.LastCellNum - 1));

        var (status, result) = await UploadAsync(workbook);

        Assert.Equal(403, status);
        Assert.Contains("Row 2: the ServiceName is required.", result.GetProperty("error").GetProperty("message").GetString());
    }
}
