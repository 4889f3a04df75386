/*
 * Exercises the main price list API and its service endpoints end to end: price lists, the
 * services priced in them, bulk price changes, the action log, and Excel export and upload. Each
 * test builds its own data under a Unique prefix, namely a service group, services and price
 * lists. It then adds items through the service endpoint and reads them back through the filtered
 * list. Upload tests start from the server's own export, edit cells with NPOI and send the
 * workbook back. They then check both the answer and whether stored prices changed or stayed as
 * they were.
 */
using NPOI.XSSF.UserModel;

namespace Melteria.Masterdata.Tests;

[Collection(nameof(HostCollection))]
public class MainPriceListTests(HostFixture host)
{
    /// <summary>
    /// Route of the endpoints for items that link a service to a price list: add, list, update,
    /// reprice, export and upload.
    /// </summary>
    private const string Api = "/api/app/main-price-list-service";

    /// <summary>
    /// The name doubles as the code, so a Unique prefix makes both unique; the upload rows below
    /// name the list by that prefix.
    /// </summary>
    private Task<Guid> CreatePriceListAsync(string name) => host.CreateAsync("main-price-list", new { code = name, name, activeStatus = true });

    private async Task<List<Guid>> CreateServicesAsync(string prefix, params string[] codes)
    {
        // Makes one new service group per call. Each code becomes a service named prefix plus
        // code, with hisCode H plus code, so code A gives the name prefix A and hisCode HA.
        var group = await host.CreateAsync("service-group", new { code = prefix, name = $"{prefix} Group", isActive = true });
        var ids = new List<Guid>();
        foreach (var code in codes)
        {
            // serviceType is 2 for the code Lab and 1 for any other code, which the ServiceType
            // filter test depends on. The reporting time of 24 is read back in that test too.
            ids.Add(await host.CreateAsync("service-service", new { code, hisCode = $"H{code}", name = $"{prefix} {code}", isActive = true, serviceType = code == "Lab" ? 2 : 1, defaultReportingTime = 24, serviceGroupId = group }));
        }
        return ids;
    }

    /// <summary>
    /// The reference price is always 10 below the price and the deposit is always 5, so a price of
    /// 120 gives 110 and 5.
    /// </summary>
    private static object Item(Guid priceList, Guid service, decimal price)
        => new { mainPriceListId = priceList, serviceId = service, servicePrice = price, serviceReferencePrice = price - 10, deposit = 5 };

    private async Task<Guid> AddAsync(Guid priceList, Guid service, decimal price)
        => (await host.SendAsync(HttpMethod.Post, Api, Item(priceList, service, price))).GetProperty("id").GetGuid();

    /// <summary>
    /// MaxResultCount of 100 keeps a test's items on one page. Extra filters are appended as query
    /// text that starts with &amp;.
    /// </summary>
    private async Task<JsonElement> ListAsync(Guid priceList, string query = "")
        => (await host.SendAsync(HttpMethod.Get, $"{Api}?MainPriceListId={priceList}&MaxResultCount=100{query}")).GetProperty("items");

    /// <summary>
    /// Returns the action descriptions of a list's log in creation order.
    /// </summary>
    private async Task<List<string>> LogTextsAsync(Guid priceList)
        => (await host.SendAsync(HttpMethod.Get, $"/api/app/main-price-list/main-price-list-log-list?MainPriceListId={priceList}&Sorting=CreationTime&MaxResultCount=100"))
            .GetProperty("items").EnumerateArray().Select(l => l.GetProperty("actionDescription").GetString()).ToList();

    /// <summary>
    /// Limits the export to one price list by its id.
    /// </summary>
    private Task<XSSFWorkbook> ExportAsync(Guid priceList) => host.ExportAsync($"{Api}/export", new { mainPriceListId = priceList });

    private Task<JsonElement> UploadAsync(XSSFWorkbook workbook) => host.UploadAsync($"{Api}/upload", workbook);

    /// <summary>
    /// Runs the shared lookup cycle with Name as the checked field, including the select list and
    /// the Excel export.
    /// </summary>
    [Fact]
    public Task Price_lists_are_created_read_listed_selected_exported_updated_and_deleted()
        => host.CrudAsync("main-price-list", name => new { code = name, name, note = "n", activeStatus = true }, "Name",
            selectList: "main-price-lists-select-two-list", export: true);

    /// <summary>
    /// Posting an empty body must report the missing code with exactly this message.
    /// </summary>
    [Fact]
    public Task A_price_list_needs_a_code_and_a_name()
        => host.AssertRequiredAsync("main-price-list", "The Code of the MainPriceList is required.");

    [Fact]
    public async Task Deactivating_activating_and_renaming_a_price_list_show_on_the_list_and_on_its_services()
    {
        var prefix = Unique();
        var priceList = await CreatePriceListAsync(prefix);
        await AddAsync(priceList, (await CreateServicesAsync(prefix, "A"))[0], 100);

        // Deactivation must show in two places: on the price list, which is then found with
        // ActiveStatus=false, and on each item, through mainPriceListActiveStatus.
        await host.SendAsync(HttpMethod.Post, $"/api/app/main-price-list/{priceList}/deactivate-main-price-list");
        var inactive = await host.SendAsync(HttpMethod.Get, $"/api/app/main-price-list?Name={prefix}&ActiveStatus=false");
        Assert.Equal(priceList, Assert.Single(inactive.GetProperty("items").EnumerateArray()).GetProperty("id").GetGuid());
        Assert.False((await ListAsync(priceList))[0].GetProperty("mainPriceListActiveStatus").GetBoolean());

        await host.SendAsync(HttpMethod.Post, $"/api/app/main-price-list/{priceList}/activate-main-price-list");
        // The update after reactivation sends no activeStatus. The list must still read as active,
        // and the new name must reach the items' mainPriceListName.
        await host.SendAsync(HttpMethod.Put, $"/api/app/main-price-list/{priceList}", new { code = "R", name = $"{prefix} Renamed" });

        var read = await host.SendAsync(HttpMethod.Get, $"/api/app/main-price-list/{priceList}");
        Assert.True(read.GetProperty("activeStatus").GetBoolean());
        var service = (await ListAsync(priceList))[0];
        Assert.True(service.GetProperty("mainPriceListActiveStatus").GetBoolean());
        Assert.Equal($"{prefix} Renamed", service.GetProperty("mainPriceListName").GetString());
    }

    [Fact]
    public async Task A_service_is_added_to_a_price_list_and_read_back()
    {
        var prefix = Unique();
        var priceList = await CreatePriceListAsync(prefix);
        var service = (await CreateServicesAsync(prefix, "A"))[0];

        // Reads the item back by the id its creation returned; the service and price list fields
        // are joined in.
        var read = await host.SendAsync(HttpMethod.Get, $"{Api}/{await AddAsync(priceList, service, 120)}");

        Assert.Equal(service, read.GetProperty("serviceId").GetGuid());
        Assert.Equal($"{prefix} A", read.GetProperty("serviceName").GetString());
        Assert.Equal("HA", read.GetProperty("serviceHISCode").GetString());
        Assert.Equal(prefix, read.GetProperty("mainPriceListName").GetString());
        // Through Item, a price of 120 gives a reference price of 110 and a deposit of 5.
        Assert.Equal([120m, 110m, 5m], new[] { "servicePrice", "serviceReferencePrice", "deposit" }.Select(p => read.GetProperty(p).GetDecimal()));
    }

    [Fact]
    public async Task Many_services_are_added_at_once_then_listed_filtered_sorted_and_their_ids_given()
    {
        var prefix = Unique();
        var priceList = await CreatePriceListAsync(prefix);
        var services = await CreateServicesAsync(prefix, "A", "B", "Lab");

        // Adding three items in bulk returns an array of three. An empty input is answered with a
        // success status whose errors hold the message; otherwise SendAsync would fail the test.
        var added = await host.SendAsync(HttpMethod.Post, $"{Api}/many", services.Select(s => Item(priceList, s, 100)).ToList());
        var empty = await host.SendAsync(HttpMethod.Post, $"{Api}/many", Array.Empty<object>());

        Assert.Equal(3, added.GetArrayLength());
        Assert.Equal("Input list cannot be empty", empty.GetProperty("errors")[0].GetString());
        // ServiceType=1 leaves out the Lab service, and sorting by name in descending order puts B
        // before A.
        var radiology = await ListAsync(priceList, "&ServiceType=1&Sorting=serviceName desc");
        Assert.Equal([$"{prefix} B", $"{prefix} A"], radiology.EnumerateArray().Select(s => s.GetProperty("serviceName").GetString()));
        // Every item costs 100, so the price range 100 to 100 keeps all of them, and the Code
        // filter alone makes the second service the first hit.
        Assert.Equal(services[1], (await ListAsync(priceList, "&Code=B&PriceFrom=100&PriceTo=100"))[0].GetProperty("serviceId").GetGuid());
        Assert.Equal(24m, (await ListAsync(priceList, "&Code=A"))[0].GetProperty("defaultReportingTime").GetDecimal());
        // The select list returns only the service ids in this list. Both sides are ordered, so
        // the order of the answer is not checked.
        var ids = await host.SendAsync(HttpMethod.Get, $"{Api}/main-price-list-service-select-two-list?mainPriceListId={priceList}");
        Assert.Equal(services.Order(), ids.EnumerateArray().Select(i => i.GetGuid()).Order());
    }

    [Fact]
    public async Task Update_sets_the_price_the_deposit_and_the_reference_price()
    {
        var prefix = Unique();
        var priceList = await CreatePriceListAsync(prefix);
        var id = await AddAsync(priceList, (await CreateServicesAsync(prefix, "A"))[0], 100);

        // The new price, deposit and reference price travel in the query string, not in a body.
        await host.SendAsync(HttpMethod.Put, $"{Api}/{id}?newPrice=150&newDeposit=20&newReferencePrice=130");

        var read = await host.SendAsync(HttpMethod.Get, $"{Api}/{id}");
        Assert.Equal([150m, 130m, 20m], new[] { "servicePrice", "serviceReferencePrice", "deposit" }.Select(p => read.GetProperty(p).GetDecimal()));
    }

    [Fact]
    public async Task Raise_and_discount_change_every_price_of_the_list_by_the_percentage_and_no_other_list()
    {
        var prefix = Unique();
        var priceList = await CreatePriceListAsync(prefix);
        var other = await CreatePriceListAsync($"{prefix} Other");
        var services = await CreateServicesAsync(prefix, "A", "B");
        await AddAsync(priceList, services[0], 100);
        await AddAsync(priceList, services[1], 200);
        await AddAsync(other, services[0], 100);

        // Raising by 10% turns 100 and 200 into 110 and 220. The 50% discount then applies to the
        // raised prices, giving 55 and 110, and the other list's item stays at 100.
        await host.SendAsync(HttpMethod.Post, $"{Api}/{priceList}/raise-main-price-list-services-price?raisePercentage=10");
        var raised = await ListAsync(priceList, "&Sorting=ServicePrice");
        await host.SendAsync(HttpMethod.Post, $"{Api}/{priceList}/discount-main-price-list-services-price?discountPercentage=50");
        var discounted = await ListAsync(priceList, "&Sorting=ServicePrice");

        Assert.Equal([110m, 220m], raised.EnumerateArray().Select(s => s.GetProperty("servicePrice").GetDecimal()));
        Assert.Equal([55m, 110m], discounted.EnumerateArray().Select(s => s.GetProperty("servicePrice").GetDecimal()));
        Assert.Equal(100m, (await ListAsync(other))[0].GetProperty("servicePrice").GetDecimal());
    }

    [Fact]
    public async Task Delete_removes_the_service_from_the_list()
    {
        var prefix = Unique();
        var priceList = await CreatePriceListAsync(prefix);
        var id = await AddAsync(priceList, (await CreateServicesAsync(prefix, "A"))[0], 100);

        await host.SendAsync(HttpMethod.Delete, $"{Api}/{id}");

        Assert.Equal(404, (await host.SendRawAsync(HttpMethod.Get, $"{Api}/{id}")).Status);
        Assert.Empty((await ListAsync(priceList)).EnumerateArray());
    }

    [Fact]
    public async Task The_log_list_shows_each_action_on_the_services_with_its_text_and_values()
    {
        var prefix = Unique();
        var priceList = await CreatePriceListAsync(prefix);
        var id = await AddAsync(priceList, (await CreateServicesAsync(prefix, "A"))[0], 100);

        // Each action writes one log entry, and the texts must come in creation order; the raise
        // and discount entries carry their percentages.
        await host.SendAsync(HttpMethod.Put, $"{Api}/{id}?newPrice=150&newDeposit=20&newReferencePrice=130");
        await host.SendAsync(HttpMethod.Post, $"{Api}/{priceList}/raise-main-price-list-services-price?raisePercentage=10");
        await host.SendAsync(HttpMethod.Post, $"{Api}/{priceList}/discount-main-price-list-services-price?discountPercentage=5");
        await host.SendAsync(HttpMethod.Delete, $"{Api}/{id}");

        Assert.Equal(["Service added", "Service price updated", "Prices raised by 10%", "Prices discounted by 5%", "Service removed"], await LogTextsAsync(priceList));
        // Reading the price list includes its logs. The entry with action 2 must hold the update's
        // old and new price, 100 to 150, and its old and new deposit, 5 to 20.
        var update = (await host.SendAsync(HttpMethod.Get, $"/api/app/main-price-list/{priceList}")).GetProperty("mainPriceListLogs")
            .EnumerateArray().Single(l => l.GetProperty("action").GetInt32() == 2);
        Assert.Equal([100m, 150m, 5m, 20m], new[] { "serviceOldPrice", "serviceUpdatedPrice", "serviceOldDeposit", "serviceUpdatedDeposit" }.Select(p => update.GetProperty(p).GetDecimal()));
        Assert.Equal($"{prefix} A", update.GetProperty("serviceName").GetString());
    }

    [Fact]
    public async Task Uploading_the_export_of_a_list_updates_its_prices_and_adds_the_new_rows()
    {
        var prefix = Unique();
        var priceList = await CreatePriceListAsync(prefix);
        var services = await CreateServicesAsync(prefix, "A", "B");
        await AddAsync(priceList, services[0], 100);
        // The export of a one-item list has a header row and one data row, with the column order
        // checked below: list name, service name, price, reference price and service id.
        var workbook = await ExportAsync(priceList);
        var sheet = workbook.GetSheetAt(0);
        // Column 2 is Service Price, so this changes the existing item's price to 175.5.
        sheet.GetRow(1).GetCell(2).SetCellValue(175.5);
        // Row 2 is used as the export returns it, without being created here. The new row gives
        // only list name, service name, price and reference price, leaving the service id column
        // empty.
        var newRow = sheet.GetRow(2);
        newRow.CreateCell(0).SetCellValue(prefix);
        newRow.CreateCell(1).SetCellValue($"{prefix} B");
        newRow.CreateCell(2).SetCellValue(60);
        newRow.CreateCell(3).SetCellValue(50);

        var result = await UploadAsync(workbook);

        Assert.True(result.GetProperty("isSuccess").GetBoolean());
        Assert.Equal("Main Price List", sheet.SheetName);
        Assert.Equal(["Main Price List Name", "Service Name", "Service Price", "Service Reference Price", "Service Id"], sheet.GetRow(0).Cells.Select(c => c.StringCellValue));
        var rows = await ListAsync(priceList, "&Sorting=serviceName");
        // Sorted by service name, A has the uploaded 175.5, and B, which is new to the list, has
        // 60.
        Assert.Equal([175.5m, 60m], rows.EnumerateArray().Select(s => s.GetProperty("servicePrice").GetDecimal()));
        Assert.Equal(services[1], rows[1].GetProperty("serviceId").GetGuid());
        // The upload adds the newest log entry.
        Assert.Equal("Services uploaded", (await LogTextsAsync(priceList))[^1]);
    }

    /// <summary>
    /// With row 1, the list name of the existing row is replaced by an unknown name. With row 2, a
    /// second list name appears next to the one kept in row 1.
    /// </summary>
    [Theory]
    [InlineData(2, "The sheet names more than one main price list.")]
    [InlineData(1, "No MainPriceList with this Name was found.")]
    public async Task An_upload_naming_two_price_lists_or_an_unknown_one_is_refused_and_nothing_changes(int row, string message)
    {
        var prefix = Unique();
        var priceList = await CreatePriceListAsync(prefix);
        await AddAsync(priceList, (await CreateServicesAsync(prefix, "A"))[0], 100);
        var workbook = await ExportAsync(priceList);
        // The existing price is set to 1, so any partly applied upload would show up in the final
        // read, which must still be 100.
        workbook.GetSheetAt(0).GetRow(1).GetCell(2).SetCellValue(1);
        workbook.GetSheetAt(0).GetRow(row).CreateCell(0).SetCellValue($"{prefix} Other");

        var result = await UploadAsync(workbook);

        // These refusals come back with a success status and isSuccess false, unlike the 403
        // answers in the tests below.
        Assert.False(result.GetProperty("isSuccess").GetBoolean());
        Assert.Equal(message, result.GetProperty("errors")[0].GetString());
        Assert.Equal(100m, (await ListAsync(priceList))[0].GetProperty("servicePrice").GetDecimal());
    }

    [Fact]
    public async Task An_upload_naming_one_new_service_twice_is_refused_and_adds_nothing()
    {
        var prefix = Unique();
        var priceList = await CreatePriceListAsync(prefix);
        var services = await CreateServicesAsync(prefix, "A", "B", "C");
        await AddAsync(priceList, services[0], 100);
        await AddAsync(priceList, services[2], 100);
        var workbook = await ExportAsync(priceList);
        // Rows 3 and 4, after the exported items in rows 1 and 2, both add service B. The
        // duplicate makes the server answer 403, and the list keeps its two items.
        foreach (var rowIndex in new[] { 3, 4 })
        {
            var row = workbook.GetSheetAt(0).GetRow(rowIndex);
            row.CreateCell(0).SetCellValue(prefix);
            row.CreateCell(1).SetCellValue($"{prefix} B");
            row.CreateCell(2).SetCellValue(60);
            row.CreateCell(3).SetCellValue(50);
        }

        var (status, body) = await host.UploadRawAsync($"{Api}/upload", workbook);

        Assert.Equal((403, "The sheet holds the same service more than once."), (status, body.GetProperty("error").GetProperty("message").GetString()));
        Assert.Equal(2, (await ListAsync(priceList)).GetArrayLength());
    }

    [Fact]
    public async Task An_upload_naming_an_unknown_service_answers_403_with_its_text_and_changes_no_price()
    {
        var prefix = Unique();
        var priceList = await CreatePriceListAsync(prefix);
        await AddAsync(priceList, (await CreateServicesAsync(prefix, "A"))[0], 100);
        var workbook = await ExportAsync(priceList);
        var sheet = workbook.GetSheetAt(0);
        // The existing price is set to 1 and a row names a service that does not exist. After the
        // 403, that price must still be 100, so no row of the upload was applied.
        sheet.GetRow(1).GetCell(2).SetCellValue(1);
        var row = sheet.GetRow(2);
        row.CreateCell(0).SetCellValue(prefix);
        row.CreateCell(1).SetCellValue("X-Ray Hnad");
        row.CreateCell(2).SetCellValue(60);
        row.CreateCell(3).SetCellValue(50);

        var (status, body) = await host.UploadRawAsync($"{Api}/upload", workbook);

        Assert.Equal(403, status);
        Assert.Equal("A row has no known service name.", body.GetProperty("error").GetProperty("message").GetString());
        Assert.Equal(100m, (await ListAsync(priceList))[0].GetProperty("servicePrice").GetDecimal());
    }

    [Fact]
    public async Task Deleting_a_service_removes_it_from_every_price_list()
    {
        var prefix = Unique();
        var first = await CreatePriceListAsync(prefix);
        var second = await CreatePriceListAsync($"{prefix} 2");
        var services = await CreateServicesAsync(prefix, "A", "B");
        await AddAsync(first, services[0], 100);
        await AddAsync(first, services[1], 100);
        await AddAsync(second, services[0], 100);

        // Deletes the service itself, not an item. Its items must leave both lists, and the
        // removal must be logged on the second list.
        await host.SendAsync(HttpMethod.Delete, $"/api/app/service-service/{services[0]}");

        Assert.Equal(services[1], Assert.Single((await ListAsync(first)).EnumerateArray()).GetProperty("serviceId").GetGuid());
        Assert.Empty((await ListAsync(second)).EnumerateArray());
        Assert.Equal("Service removed", (await LogTextsAsync(second))[^1]);
    }
}
