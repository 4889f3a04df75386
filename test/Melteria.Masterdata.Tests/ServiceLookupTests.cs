/*
 * Checks the small lookups that services use: code-and-name lookups, service prices, cross tenent
 * providers and service groups. Most run through the shared CRUD helper with a body factory that
 * takes one string. The rest post bodies directly and read the answers, and a theory runs the
 * required-field check once per field message.
 */
namespace Melteria.Masterdata.Tests;

[Collection(nameof(HostCollection))]
public class ServiceLookupTests(HostFixture host)
{
    /// <summary>
    /// Body for lookups that carry a code, a name and an active flag; the code reuses the name.
    /// </summary>
    private static object CodeName(string name) => new { code = name, name, isActive = true };

    [Theory]
    [InlineData("service-type", "service-types-select-two-list")]
    [InlineData("provider-category", "provider-categories-select-two-list")]
    [InlineData("body-part", "body-parts-select-two-list")]
    [InlineData("classification", "classifications-select-two-list")]
    public Task Code_name_lookups_are_created_read_listed_selected_exported_updated_and_deleted(string service, string selectList)
        => host.CrudAsync(service, CodeName, "Name", selectList: selectList, export: true);

    [Fact]
    public Task Service_prices_are_created_read_listed_exported_updated_and_deleted()
        => host.CrudAsync("service-price", type => new { crossTenantId = Guid.NewGuid(), price = 12.5m, type, isActive = true }, "Type", export: true);

    [Fact]
    public Task Cross_tenent_providers_are_created_read_listed_updated_and_deleted()
        => host.CrudAsync("cross-tenent-provider", nameEnglish => new { crossTenantId = Guid.NewGuid(), nameArabic = "مزود", nameEnglish, isActive = true }, "NameEnglish");

    [Fact]
    public async Task Cross_tenent_providers_are_listed_by_their_cross_tenant_ids()
    {
        var crossTenantId = Guid.NewGuid();
        var id = await host.CreateAsync("cross-tenent-provider", new { crossTenantId, nameArabic = "أ", nameEnglish = "Tenant A" });
        await host.CreateAsync("cross-tenent-provider", new { crossTenantId = Guid.NewGuid(), nameArabic = "ب", nameEnglish = "Tenant B" });

        // One real and one random cross tenant id are sent as repeated CrossTenentIds; only the
        // provider with the real id may match, and the Tenant B provider from this test must not.
        var page = await host.SendAsync(HttpMethod.Get, $"/api/app/cross-tenent-provider?CrossTenentIds={crossTenantId}&CrossTenentIds={Guid.NewGuid()}");

        Assert.Equal(id, Assert.Single(page.GetProperty("items").EnumerateArray()).GetProperty("id").GetGuid());
    }

    [Fact]
    public async Task Posting_a_service_group_creates_it()
    {
        var created = await host.SendAsync(HttpMethod.Post, "/api/app/service-group", CodeName("Radiology"));

        // A non-empty id shows that the post saved the group and answered with the stored record.
        Assert.NotEqual(Guid.Empty, created.GetProperty("id").GetGuid());
        Assert.Equal("Radiology", created.GetProperty("name").GetString());
    }

    /// <summary>
    /// service-price and cross-tenent-provider appear twice because each has two required fields,
    /// and each case checks one message.
    /// </summary>
    [Theory]
    [InlineData("service-type", "The Code of the Service Type is required.")]
    [InlineData("service-group", "The Name of the Service Group is required.")]
    [InlineData("body-part", "The Code of the Body Part is required.")]
    [InlineData("classification", "The Name of the Classification is required.")]
    [InlineData("service-price", "The Price of the Service Price is required.")]
    [InlineData("service-price", "The Type of the Service Price is required.")]
    [InlineData("cross-tenent-provider", "The CrossTenantId of the Cross Tenent Provider is required.")]
    [InlineData("cross-tenent-provider", "The NameEnglish of the Cross Tenent Provider is required.")]
    public Task An_empty_required_field_answers_400_with_its_text(string service, string message)
        => host.AssertRequiredAsync(service, message);
}
