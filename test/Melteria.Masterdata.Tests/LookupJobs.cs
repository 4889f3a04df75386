/*
 * Shared CRUD and validation checks for simple lookup services under /api/app, written as
 * extensions on HostFixture. CrudAsync runs one fixed sequence on a service: create two records,
 * read one, page and sort, optionally check the select list and the export, update, then delete
 * and expect 404.
 */
using NPOI.XSSF.UserModel;

namespace Melteria.Masterdata.Tests;

public static class LookupJobs
{
    public static async Task<Guid> CreateAsync(this HostFixture host, string service, object body)
        => (await host.SendAsync(HttpMethod.Post, $"/api/app/{service}", body)).GetProperty("id").GetGuid();

    public static async Task CrudAsync(this HostFixture host, string service, Func<string, object> body, string field,
        string filter = null, string selectList = null, bool export = false)
    {
        // The field comes in PascalCase for query strings, while JSON responses use camelCase, so
        // Name becomes name.
        var json = char.ToLowerInvariant(field[0]) + field[1..];
        var prefix = Guid.NewGuid().ToString("N")[..8];
        // Creates records named prefix plus B and prefix plus A under a fresh prefix. Sorting by
        // the field and skipping one of the two matches must leave B, which checks the filter and
        // the order together.
        var id = await host.CreateAsync(service, body($"{prefix}B"));
        await host.CreateAsync(service, body($"{prefix}A"));
        Assert.Equal($"{prefix}B", (await host.SendAsync(HttpMethod.Get, $"/api/app/{service}/{id}")).GetProperty(json).GetString());

        var page = await host.SendAsync(HttpMethod.Get, $"/api/app/{service}?{filter ?? field}={prefix}&Sorting={field}&SkipCount=1&MaxResultCount=1");
        Assert.Equal(2, page.GetProperty("totalCount").GetInt32());
        Assert.Equal($"{prefix}B", page.GetProperty("items")[0].GetProperty(json).GetString());

        if (selectList != null)
        {
            var items = await host.SendAsync(HttpMethod.Get, $"/api/app/{service}/{selectList}");
            Assert.Contains(items.EnumerateArray(), i => i.GetProperty("id").GetGuid() == id && i.GetProperty("text").GetString() == $"{prefix}B");
        }

        if (export)
        {
            // The export is filtered by the prefix. A last row index of 2 means a header row plus
            // the two records.
            using var response = await host.CreateClient().PostAsJsonAsync($"/api/app/{service}/export", new Dictionary<string, string> { [field] = prefix });
            response.EnsureSuccessStatusCode();
            var sheet = new XSSFWorkbook(await response.Content.ReadAsStreamAsync()).GetSheetAt(0);
            Assert.Equal(2, sheet.LastRowNum);
        }

        await host.SendAsync(HttpMethod.Put, $"/api/app/{service}/{id}", body($"{prefix}C"));
        Assert.Equal($"{prefix}C", (await host.SendAsync(HttpMethod.Get, $"/api/app/{service}/{id}")).GetProperty(json).GetString());

        await host.SendAsync(HttpMethod.Delete, $"/api/app/{service}/{id}");
        Assert.Equal(404, (await host.SendRawAsync(HttpMethod.Get, $"/api/app/{service}/{id}")).Status);
    }

    public static async Task AssertRequiredAsync(this HostFixture host, string service, string message)
    {
        // Posting an empty object must fail validation, and the expected text must be among the
        // validationErrors of the error body.
        var (status, body) = await host.SendRawAsync(HttpMethod.Post, $"/api/app/{service}", new { });

        Assert.Equal(400, status);
        Assert.Contains(body.GetProperty("error").GetProperty("validationErrors").EnumerateArray(), e => e.GetProperty("message").GetString() == message);
    }
}
