/*
 * Integration tests of the category API, each a short sequence against the shared host. They cover
 * create and read back, filtered paged listing, the select list, update, Excel export, delete, and
 * the required-code message. The local CreateAsync posts an active category and returns the
 * response body.
 */
using NPOI.XSSF.UserModel;

namespace Melteria.Masterdata.Tests;

[Collection(nameof(HostCollection))]
public class CategoryTests(HostFixture host)
{
    private async Task<JsonElement> CreateAsync(string code, string name)
        => await host.SendAsync(HttpMethod.Post, "/api/app/category", new { code, name, isActive = true });

    [Fact]
    public async Task Create_returns_the_category_and_get_reads_it_back()
    {
        var created = await CreateAsync("C1", "Cardiology");
        Assert.Equal("Cardiology", created.GetProperty("name").GetString());

        var read = await host.SendAsync(HttpMethod.Get, $"/api/app/category/{created.GetProperty("id")}");
        Assert.Equal("C1", read.GetProperty("code").GetString());
    }

    [Fact]
    public async Task List_filters_sorts_pages_and_counts()
    {
        await CreateAsync("L2", "ListB");
        await CreateAsync("L1", "ListA");

        // Both categories match Name=List; sorted by name and skipping one with a page of one, the
        // page holds ListB while totalCount still counts two.
        var page = await host.SendAsync(HttpMethod.Get, "/api/app/category?Name=List&Sorting=Name&SkipCount=1&MaxResultCount=1");

        Assert.Equal(2, page.GetProperty("totalCount").GetInt32());
        Assert.Equal("ListB", page.GetProperty("items")[0].GetProperty("name").GetString());
    }

    [Fact]
    public async Task Select_list_gives_id_and_text_pairs()
    {
        var created = await CreateAsync("S1", "Selectable");

        var list = await host.SendAsync(HttpMethod.Get, "/api/app/category/categories-select-two-list");

        Assert.Contains(list.EnumerateArray(), i => i.GetProperty("id").GetGuid() == created.GetProperty("id").GetGuid() && i.GetProperty("text").GetString() == "Selectable");
    }

    [Fact]
    public async Task Update_changes_the_category()
    {
        var id = (await CreateAsync("U1", "Before")).GetProperty("id");

        await host.SendAsync(HttpMethod.Put, $"/api/app/category/{id}", new { code = "U1", name = "After", isActive = false });

        var read = await host.SendAsync(HttpMethod.Get, $"/api/app/category/{id}");
        Assert.Equal("After", read.GetProperty("name").GetString());
        Assert.False(read.GetProperty("isActive").GetBoolean());
    }

    [Fact]
    public async Task Export_downloads_a_header_row_and_a_row_per_category()
    {
        await CreateAsync("E1", "ExportOne");
        await CreateAsync("E2", "ExportTwo");

        using var response = await host.CreateClient().PostAsJsonAsync("/api/app/category/export", new { name = "Export" });

        response.EnsureSuccessStatusCode();
        var sheet = new XSSFWorkbook(await response.Content.ReadAsStreamAsync()).GetSheetAt(0);
        Assert.Equal("Code", sheet.GetRow(0).GetCell(0).StringCellValue);
        // LastRowNum is zero-based, so 2 means the header plus two data rows, the two categories
        // whose names contain Export.
        Assert.Equal(2, sheet.LastRowNum);
    }

    [Fact]
    public async Task Delete_removes_the_category_and_a_later_get_answers_404()
    {
        var id = (await CreateAsync("D1", "Deleted")).GetProperty("id");

        await host.SendAsync(HttpMethod.Delete, $"/api/app/category/{id}");

        // SendRawAsync returns the status instead of failing, so the 404 after delete can be
        // checked.
        var (status, _) = await host.SendRawAsync(HttpMethod.Get, $"/api/app/category/{id}");
        Assert.Equal(404, status);
    }

    [Fact]
    public async Task Create_with_an_empty_code_answers_400_with_the_required_text()
    {
        // Only the code is empty, so exactly one validation error is expected.
        var (status, body) = await host.SendRawAsync(HttpMethod.Post, "/api/app/category", new { code = "", name = "NoCode" });

        Assert.Equal(400, status);
        var error = Assert.Single(body.GetProperty("error").GetProperty("validationErrors").EnumerateArray());
        Assert.Equal("The Code of the Category is required.", error.GetProperty("message").GetString());
    }
}
