/*
 * Exercises the medical service endpoints end to end. Each test makes a unique name prefix,
 * creates a body part, a classification and a service group under it, then creates services that
 * reference those three lookups. The private helpers build the service body, post it, read it by
 * id, list by name and round-trip the Excel export and upload through NPOI, so tests can edit
 * exported cells and upload them again. Because the host is shared, every filter and assertion is
 * scoped to the prefix. The upload tests check both the success path and that a refused sheet
 * leaves stored services unchanged.
 */
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Melteria.Masterdata.Tests;

[Collection(nameof(HostCollection))]
public class ServiceTests(HostFixture host)
{
    private const string Api = "/api/app/service-service";

    /// <summary>
    /// Creates the three lookups in order and returns their ids as a tuple; the names end in Knee,
    /// Class and Group, which later assertions read back.
    /// </summary>
    private async Task<(Guid BodyPart, Guid Classification, Guid Group)> CreateLookupsAsync(string prefix)
        => (await host.CreateAsync("body-part", new { code = prefix, name = $"{prefix} Knee", isActive = true }),
            await host.CreateAsync("classification", new { code = prefix, name = $"{prefix} Class", isActive = true }),
            await host.CreateAsync("service-group", new { code = prefix, name = $"{prefix} Group", isActive = true }));

    /// <summary>
    /// Full create body for one service: the secondary language name is the name plus " Zweit" and
    /// the preparation is the name plus " fasting", which the autocomplete and preparation tests
    /// search for. serviceType 1 is the type that later filters and the export expect.
    /// </summary>
    private static Dictionary<string, object> Body(string name, (Guid BodyPart, Guid Classification, Guid Group) refs) => new()
    {
        ["code"] = name, ["name"] = name, ["secondaryLanguageName"] = $"{name} Zweit", ["isActive"] = true, ["serviceType"] = 1,
        ["examGender"] = 1, ["preparation"] = $"{name} fasting", ["checkAfter"] = 2, ["defaultProcudureTime"] = 30.5,
        ["defaultReportingTime"] = 1.5, ["bodyPartIds"] = new[] { refs.BodyPart }, ["classificationId"] = refs.Classification,
        ["serviceGroupId"] = refs.Group,
    };

    /// <summary>
    /// The optional change callback edits the body after it is built, letting a test override one
    /// field, such as the service type, or add required service ids before posting.
    /// </summary>
    private async Task<Guid> CreateAsync(string name, (Guid, Guid, Guid) refs, Action<Dictionary<string, object>> change = null)
    {
        var body = Body(name, refs);
        change?.Invoke(body);
        return await host.CreateAsync("service-service", body);
    }

    private Task<JsonElement> GetAsync(Guid id) => host.SendAsync(HttpMethod.Get, $"{Api}/{id}");

    /// <summary>
    /// Name filter with Sorting=Name and room for 100 items, so a test sees every service matching
    /// its prefix, in name order.
    /// </summary>
    private async Task<JsonElement> ListAsync(string name)
        => (await host.SendAsync(HttpMethod.Get, $"{Api}?Name={name}&Sorting=Name&MaxResultCount=100")).GetProperty("items");

    /// <summary>
    /// The export takes the same name filter, so the workbook holds only the services picked by the
    /// given text.
    /// </summary>
    private Task<XSSFWorkbook> ExportAsync(string name) => host.ExportAsync($"{Api}/export", new { name });

    /// <summary>
    /// UploadRawAsync returns the status and body, so the tests can assert refused uploads by
    /// status and message.
    /// </summary>
    private Task<(int Status, JsonElement Body)> UploadAsync(XSSFWorkbook workbook) => host.UploadRawAsync($"{Api}/upload", workbook);

    [Fact]
    public async Task Create_returns_the_service_with_its_body_part_classification_and_group_and_get_reads_it_back()
    {
        var prefix = Unique();
        var refs = await CreateLookupsAsync(prefix);

        var created = await host.SendAsync(HttpMethod.Post, Api, Body($"{prefix} MRI", refs));
        var read = await GetAsync(created.GetProperty("id").GetGuid());

        Assert.Equal($"{prefix} MRI", read.GetProperty("name").GetString());
        Assert.Equal($"{prefix} Knee", Assert.Single(read.GetProperty("bodyParts").EnumerateArray()).GetProperty("name").GetString());
        Assert.Equal($"{prefix} Class", read.GetProperty("classification").GetProperty("name").GetString());
        Assert.Equal(refs.Group, read.GetProperty("serviceGroup").GetProperty("id").GetGuid());
        // The fractional procedure time 30.5 must survive the round trip.
        Assert.Equal(30.5, read.GetProperty("defaultProcudureTime").GetDouble());
    }

    [Fact]
    public async Task List_filters_sorts_pages_and_counts()
    {
        var prefix = Unique();
        var refs = await CreateLookupsAsync(prefix);
        await CreateAsync($"{prefix} B", refs);
        await CreateAsync($"{prefix} A", refs, b => b["serviceType"] = 2);
        await CreateAsync($"{prefix} C", refs);

        // A has service type 2 and falls out, leaving B and C; sorted by name descending they read
        // C then B, and SkipCount=1 with MaxResultCount=1 yields only B, while totalCount still
        // counts both matches.
        var page = await host.SendAsync(HttpMethod.Get, $"{Api}?Name={prefix}&ServiceType=1&ServiceGroupId={refs.Group}&Sorting=Name desc&SkipCount=1&MaxResultCount=1");

        Assert.Equal(2, page.GetProperty("totalCount").GetInt32());
        Assert.Equal($"{prefix} B", Assert.Single(page.GetProperty("items").EnumerateArray()).GetProperty("name").GetString());
    }

    [Fact]
    public async Task Select_list_gives_every_service_as_id_and_text()
    {
        var prefix = Unique();
        var id = await CreateAsync($"{prefix} Select", await CreateLookupsAsync(prefix));

        var list = await host.SendAsync(HttpMethod.Get, $"{Api}/services-select-two-list");

        Assert.Contains(list.EnumerateArray(), i => i.GetProperty("id").GetGuid() == id && i.GetProperty("text").GetString() == $"{prefix} Select");
    }

    [Fact]
    public async Task Autocomplete_matches_the_name_or_the_secondary_language_name_ignoring_case()
    {
        var prefix = Unique();
        var refs = await CreateLookupsAsync(prefix);
        var id = await CreateAsync($"{prefix} Auto", refs);
        await CreateAsync($"{prefix} Other", refs);

        // The term has outer spaces and upper case, so the match must trim and ignore case; the
        // Other service shares the prefix and must not appear, hence a total of 1.
        var byName = await host.SendAsync(HttpMethod.Get, $"{Api}/services-for-auto-complete?term= {prefix} AUTO ");
        // This term matches only the secondary language name "<prefix> Auto Zweit" built by Body.
        var bySecondName = await host.SendAsync(HttpMethod.Get, $"{Api}/services-for-auto-complete?term={prefix} auto zweit");

        Assert.Equal(id, Assert.Single(byName.GetProperty("results").EnumerateArray()).GetProperty("id").GetGuid());
        Assert.Equal(1, byName.GetProperty("totalCount").GetInt32());
        Assert.Equal(id, Assert.Single(bySecondName.GetProperty("results").EnumerateArray()).GetProperty("id").GetGuid());
    }

    [Fact]
    public async Task A_service_that_requires_others_lists_them_and_is_not_among_the_services_with_no_children()
    {
        var prefix = Unique();
        var refs = await CreateLookupsAsync(prefix);
        var child = await CreateAsync($"{prefix} Child", refs);
        var parent = await CreateAsync($"{prefix} Parent", refs, b => b["requiresAdditionalServiceIds"] = new[] { child });

        var required = await host.SendAsync(HttpMethod.Get, $"{Api}/{parent}/additional-required-services");
        // The child requires nothing, so it is listed among services with no children; the parent
        // requires the child, so it is not.
        var noChildren = (await host.SendAsync(HttpMethod.Get, $"{Api}/service-with-no-children")).EnumerateArray().Select(i => i.GetProperty("id").GetGuid()).ToList();

        Assert.Equal(child, Assert.Single(required.EnumerateArray()).GetGuid());
        Assert.Equal(prefix + " Child", (await GetAsync(parent)).GetProperty("additionalRequiredServices")[0].GetProperty("name").GetString());
        Assert.Contains(child, noChildren);
        Assert.DoesNotContain(parent, noChildren);
    }

    [Fact]
    public async Task Preparations_are_read_for_the_given_ids_and_none_without_ids()
    {
        var prefix = Unique();
        var refs = await CreateLookupsAsync(prefix);
        var first = await CreateAsync($"{prefix} One", refs);
        await CreateAsync($"{prefix} Two", refs);

        // The random second id matches no service, so only the first service's preparation comes
        // back; the Two service is not asked for.
        var preparations = await host.SendAsync(HttpMethod.Get, $"{Api}/preparations-by-service-ids?serviceIds={first}&serviceIds={Guid.NewGuid()}");
        // With no serviceIds at all, the answer is an empty array, not every preparation.
        var none = await host.SendAsync(HttpMethod.Get, $"{Api}/preparations-by-service-ids");

        var preparation = Assert.Single(preparations.EnumerateArray());
        Assert.Equal(first, preparation.GetProperty("serviceId").GetGuid());
        Assert.Equal($"{prefix} One fasting", preparation.GetProperty("preparation").GetString());
        Assert.Empty(none.EnumerateArray());
    }

    [Fact]
    public async Task Update_changes_the_service_and_its_references()
    {
        var prefix = Unique();
        var refs = await CreateLookupsAsync(prefix);
        var id = await CreateAsync($"{prefix} Before", refs);
        var body = Body($"{prefix} After", refs);
        // A null classification and an empty body part list must clear those references rather
        // than keep the old ones.
        body["classificationId"] = null;
        body["bodyPartIds"] = Array.Empty<Guid>();

        await host.SendAsync(HttpMethod.Put, $"{Api}/{id}", body);

        var read = await GetAsync(id);
        Assert.Equal($"{prefix} After", read.GetProperty("name").GetString());
        Assert.Equal(JsonValueKind.Null, read.GetProperty("classification").ValueKind);
        Assert.Empty(read.GetProperty("bodyParts").EnumerateArray());
    }

    [Fact]
    public async Task Delete_removes_the_service_and_a_later_get_answers_404()
    {
        var prefix = Unique();
        var id = await CreateAsync($"{prefix} Deleted", await CreateLookupsAsync(prefix));

        await host.SendAsync(HttpMethod.Delete, $"{Api}/{id}");

        Assert.Equal(404, (await host.SendRawAsync(HttpMethod.Get, $"{Api}/{id}")).Status);
    }

    [Fact]
    public async Task Renaming_a_body_part_or_a_classification_renames_it_on_its_services()
    {
        var prefix = Unique();
        var refs = await CreateLookupsAsync(prefix);
        var id = await CreateAsync($"{prefix} Renamed", refs);

        // Renaming the lookups themselves, after the service exists, must show on the service
        // read, code included.
        await host.SendAsync(HttpMethod.Put, $"/api/app/body-part/{refs.BodyPart}", new { code = "BP", name = $"{prefix} Shoulder", isActive = true });
        await host.SendAsync(HttpMethod.Put, $"/api/app/classification/{refs.Classification}", new { code = "CL", name = $"{prefix} Other", isActive = true });

        var read = await GetAsync(id);
        Assert.Equal($"{prefix} Shoulder", read.GetProperty("bodyParts")[0].GetProperty("name").GetString());
        Assert.Equal("CL", read.GetProperty("classification").GetProperty("code").GetString());
        Assert.Equal($"{prefix} Other", read.GetProperty("classification").GetProperty("name").GetString());
    }

    [Fact]
    public async Task Export_downloads_a_header_a_row_per_service_and_the_reference_sheets()
    {
        var prefix = Unique();
        var refs = await CreateLookupsAsync(prefix);
        await CreateAsync($"{prefix} X1", refs);
        await CreateAsync($"{prefix} X2", refs);

        var workbook = await ExportAsync(prefix);

        var sheet = workbook.GetSheetAt(0);
        Assert.Equal("Services", sheet.SheetName);
        // Column order of the Services sheet: Code, HIS Code and Name first, with Exam Gender Id
        // at column 34.
        Assert.Equal(["Code", "HIS Code", "Name"], Enumerable.Range(0, 3).Select(i => sheet.GetRow(0).GetCell(i).StringCellValue));
        Assert.Equal("Exam Gender Id", sheet.GetRow(0).GetCell(34).StringCellValue);
        // Rows 1 and 2 hold the two services in name order, X1 before X2.
        Assert.Equal([$"{prefix} X1", $"{prefix} X2"], new[] { 1, 2 }.Select(r => sheet.GetRow(r).GetCell(2).StringCellValue));
        Assert.Equal($"{prefix} Knee", sheet.GetRow(1).GetCell(13).StringCellValue);
        // Column 13 holds the body part name and column 15 the service type, where type 1 is
        // exported as Radiology.
        Assert.Equal("Radiology", sheet.GetRow(1).GetCell(15).StringCellValue);
        Assert.Equal(["BodyParts", "Classifications", "ServiceGroups", "ExamGender", "ServiceTypes"], Enumerable.Range(1, 5).Select(i => workbook.GetSheetName(i)));
        // The reference sheets list the name in column 0 and the id in column 1, from row 1 to the
        // last row; the ServiceGroups sheet must hold this test's group.
        Assert.Contains(Enumerable.Range(1, workbook.GetSheet("ServiceGroups").LastRowNum).Select(workbook.GetSheet("ServiceGroups").GetRow),
            r => r.GetCell(0).StringCellValue == $"{prefix} Group" && r.GetCell(1).StringCellValue == refs.Group.ToString());
    }

    [Fact]
    public async Task Uploading_the_export_updates_the_listed_services_and_creates_the_new_rows()
    {
        var prefix = Unique();
        var refs = await CreateLookupsAsync(prefix);
        var child = await CreateAsync($"{prefix} U0", refs);
        var id = await CreateAsync($"{prefix} U1", refs, b =>
        {
            b["requiresTechnician"] = true;
            b["requiresAdditionalServiceIds"] = new[] { child };
        });
        // Exporting by the U1 name puts U1 in row 1; the steps below rely on the sheet already
        // holding a row at index 2, since NPOI's GetRow returns null for a row that does not
        // exist.
        var workbook = await ExportAsync($"{prefix} U1");
        var sheet = workbook.GetSheetAt(0);
        // Column 3 holds the secondary language name, which the assertion below reads back as the
        // new text.
        sheet.GetRow(1).GetCell(3).SetCellValue($"{prefix} Renamed");
        var newRow = sheet.GetRow(2);
        // Copies the first 30 cells of the U1 row as text into the new row, then changes its code,
        // its name and column 25, the exam gender, where Female is expected to store 2.
        for (var column = 0; column < 30; column++)
        {
            newRow.CreateCell(column).SetCellValue(sheet.GetRow(1).GetCell(column).StringCellValue);
        }
        newRow.GetCell(0).SetCellValue($"{prefix} N");
        newRow.GetCell(2).SetCellValue($"{prefix} U2");
        newRow.GetCell(25).SetCellValue("Female");

        var (status, body) = await UploadAsync(workbook);

        // Passing the response body as the failure message shows why a refused upload failed.
        Assert.True(status == 200, body.ToString());
        var updated = await GetAsync(id);
        Assert.Equal($"{prefix} Renamed", updated.GetProperty("secondaryLanguageName").GetString());
        // requiresTechnician and the required child service were not edited in the sheet and must
        // keep their stored values after the upload.
        Assert.True(updated.GetProperty("requiresTechnician").GetBoolean());
        Assert.Equal(child, updated.GetProperty("additionalRequiredServices")[0].GetProperty("id").GetGuid());
        // The new service is found by its name and must carry the body part, classification and
        // group copied from the U1 row.
        var created = (await ListAsync($"{prefix} U2"))[0];
        Assert.Equal($"{prefix} N", created.GetProperty("code").GetString());
        Assert.Equal(2, created.GetProperty("examGender").GetInt32());
        Assert.Equal(refs.BodyPart, created.GetProperty("bodyParts")[0].GetProperty("id").GetGuid());
        Assert.Equal(refs.Classification, created.GetProperty("classification").GetProperty("id").GetGuid());
        Assert.Equal(refs.Group, created.GetProperty("serviceGroup").GetProperty("id").GetGuid());
    }

    [Fact]
    public async Task Two_uploaded_rows_with_one_new_service_name_are_refused()
    {
        var prefix = Unique();
        var refs = await CreateLookupsAsync(prefix);
        await CreateAsync($"{prefix} D1", refs);
        await CreateAsync($"{prefix} D2", refs);
        var workbook = await ExportAsync($"{prefix} D");
        var sheet = workbook.GetSheetAt(0);
        // Rows 3 and 4 get different codes but the same new name, Twice, with every other cell
        // copied from row 1, which holds D1.
        foreach (var rowIndex in new[] { 3, 4 })
        {
            var row = sheet.GetRow(rowIndex);
            for (var column = 0; column < 30; column++)
            {
                row.CreateCell(column).SetCellValue(sheet.GetRow(1).GetCell(column).StringCellValue);
            }
            row.GetCell(0).SetCellValue($"{prefix} N{rowIndex}");
            row.GetCell(2).SetCellValue($"{prefix} Twice");
        }

        var (status, body) = await UploadAsync(workbook);

        Assert.Equal((403, "The sheet holds the same service more than once."), (status, body.GetProperty("error").GetProperty("message").GetString()));
        // The refusal covers the whole sheet: neither Twice row may have been created.
        Assert.Equal(0, (await ListAsync($"{prefix} Twice")).GetArrayLength());
    }

    /// <summary>
    /// Column 2 is the name, column 15 the service type and column 16 the service group; each case
    /// blanks or spoils one of them.
    /// </summary>
    [Theory]
    [InlineData(2, "", "A row has no known service name.")]
    [InlineData(16, "No such group", "A row has no known service group.")]
    [InlineData(15, "No such type", "A row has no known service type.")]
    public async Task An_uploaded_row_without_a_known_name_group_or_type_is_refused_and_nothing_changes(int column, string value, string message)
    {
        var prefix = Unique();
        var refs = await CreateLookupsAsync(prefix);
        var id = await CreateAsync($"{prefix} R", refs);
        var workbook = await ExportAsync($"{prefix} R");
        // Column 4 is the description; changing it as well means a partial save would show up on
        // the stored service.
        workbook.GetSheetAt(0).GetRow(1).GetCell(4).SetCellValue("changed");
        workbook.GetSheetAt(0).GetRow(1).GetCell(column).SetCellValue(value);

        var (status, body) = await UploadAsync(workbook);

        Assert.Equal(403, status);
        Assert.Equal(message, body.GetProperty("error").GetProperty("message").GetString());
        // The description still reads null, showing that the refused upload wrote nothing, not
        // even the row's valid changes.
        Assert.Equal(JsonValueKind.Null, (await GetAsync(id)).GetProperty("description").ValueKind);
    }
}
