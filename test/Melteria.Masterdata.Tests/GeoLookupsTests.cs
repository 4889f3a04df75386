/*
 * Integration tests for the geographic and simple lookup services: country, state, city and
 * region, plus title, nationality, identity type and currency. Most lookups are run through the
 * shared CrudAsync job with a body factory, the name field, an optional filter query, a
 * select-list route and export enabled. CreateChainAsync builds a country, state, city and region
 * where each child stores its parents' ids and names. The rename tests use that chain to check
 * that a changed name is copied down to every descendant. The other tests check the default-title
 * and default-identity-type routes, the distributed title event, and the text of the
 * required-field errors.
 */
namespace Melteria.Masterdata.Tests;

[Collection(nameof(HostCollection))]
public class GeoLookupsTests(HostFixture host)
{
    /// <summary>
    /// Shortcut for host.CreateAsync, which posts to the named service and returns the new id.
    /// </summary>
    private Task<Guid> CreateAsync(string service, object body) => host.CreateAsync(service, body);

    /// <summary>
    /// Reads one string field from a GET on /api/app/{path}. The rename tests use it to see the
    /// parent names copied onto child records.
    /// </summary>
    private async Task<string> GetNameAsync(string path, string field)
        => (await host.SendAsync(HttpMethod.Get, $"/api/app/{path}")).GetProperty(field).GetString()!;

    /// <summary>
    /// The child bodies repeat each parent's name next to its id, so the stored names start as
    /// Egypt, Giza and Dokki. The rename tests check that those copies change.
    /// </summary>
    private async Task<(Guid Country, Guid State, Guid City, Guid Region)> CreateChainAsync()
    {
        var country = await CreateAsync("country", new { countryName = "Egypt" });
        var state = await CreateAsync("state", new { stateName = "Giza", countryId = country, countryName = "Egypt" });
        var parents = new { stateId = state, stateName = "Giza", countryId = country, countryName = "Egypt" };
        var city = await CreateAsync("city", new { cityName = "Dokki", parents.stateId, parents.stateName, parents.countryId, parents.countryName });
        var region = await CreateAsync("region", new { regionName = "Mesaha", cityId = city, cityName = "Dokki", parents.stateId, parents.stateName, parents.countryId, parents.countryName });
        return (country, state, city, region);
    }

    [Fact]
    public Task Country_jobs() => host.CrudAsync("country", n => new { countryName = n }, "CountryName", selectList: "countries-select-two-list", export: true);

    [Fact]
    public async Task State_jobs_within_a_country()
    {
        var country = await CreateAsync("country", new { countryName = "Oman" });
        // The filter query ends in StateName so that a name can be appended to it. The select-list
        // route is scoped to the new country.
        await host.CrudAsync("state", n => new { stateName = n, countryId = country, countryName = "Oman" }, "StateName",
            $"CountryId={country}&StateName", $"states-select-two-list-by-country-id?countryId={country}", export: true);
    }

    [Fact]
    public async Task City_jobs_within_a_state()
    {
        var (country, state, _, _) = await CreateChainAsync();
        await host.CrudAsync("city", n => new { cityName = n, stateId = state, stateName = "Giza", countryId = country, countryName = "Egypt" }, "CityName",
            $"StateId={state}&CityName", $"cities-select-two-list-by-state-id?stateId={state}", export: true);
    }

    [Fact]
    public async Task Region_jobs_within_a_city()
    {
        var (country, state, city, _) = await CreateChainAsync();
        await host.CrudAsync("region", n => new { regionName = n, cityId = city, cityName = "Dokki", stateId = state, stateName = "Giza", countryId = country, countryName = "Egypt" },
            "RegionName", $"CityId={city}&RegionName", $"regions-select-two-list-by-city-id?cityId={city}", export: true);
    }

    [Fact]
    public Task Title_jobs() => host.CrudAsync("title", n => new { name = n }, "Name", selectList: "titles-select-two-list", export: true);

    [Theory]
    [InlineData("nationality", "nationalities-select-two-list")]
    [InlineData("identity-type", "identity-types-select-two-list")]
    [InlineData("currency", "currencies-select-two-list")]
    public Task Code_and_name_lookup_jobs(string service, string select)
        => host.CrudAsync(service, n => new { code = n, name = n, isActive = true }, "Name", selectList: select, export: true);

    [Fact]
    public async Task Renaming_a_country_renames_it_on_its_states_cities_and_regions()
    {
        var (country, state, city, region) = await CreateChainAsync();

        // Only countryName is sent; the state, city and region created in the chain are expected
        // to show the new name afterwards.
        await host.SendAsync(HttpMethod.Put, $"/api/app/country/{country}", new { countryName = "Misr" });

        Assert.Equal("Misr", await GetNameAsync($"state/{state}", "countryName"));
        Assert.Equal("Misr", await GetNameAsync($"city/{city}", "countryName"));
        Assert.Equal("Misr", await GetNameAsync($"region/{region}", "countryName"));
    }

    [Fact]
    public async Task Renaming_a_state_renames_it_on_its_cities_and_regions()
    {
        var (_, state, city, region) = await CreateChainAsync();

        await host.SendAsync(HttpMethod.Put, $"/api/app/state/{state}", new { stateName = "Al Jizah" });

        Assert.Equal("Al Jizah", await GetNameAsync($"city/{city}", "stateName"));
        Assert.Equal("Al Jizah", await GetNameAsync($"region/{region}", "stateName"));
    }

    [Fact]
    public async Task Renaming_a_city_renames_it_on_its_regions()
    {
        var (_, _, city, region) = await CreateChainAsync();
        // The sibling is created with only the city's id and name, no state or country. It is
        // still renamed, so the rename reaches every region that has this cityId.
        var sibling = await CreateAsync("region", new { regionName = "Tahrir", cityId = city, cityName = "Dokki" });

        await host.SendAsync(HttpMethod.Put, $"/api/app/city/{city}", new { cityName = "Ad Duqqi" });

        Assert.Equal("Ad Duqqi", await GetNameAsync($"region/{region}", "cityName"));
        Assert.Equal("Ad Duqqi", await GetNameAsync($"region/{sibling}", "cityName"));
    }

    [Fact]
    public async Task Renaming_a_title_publishes_the_distributed_title_updated_event()
    {
        var id = await CreateAsync("title", new { name = "Mr." });
        // A random suffix makes the new name unique, so the log search below matches only this
        // test's event.
        var name = "Sir " + Guid.NewGuid().ToString("N")[..8];

        await host.SendAsync(HttpMethod.Put, $"/api/app/title/{id}", new { name });

        // The published event is logged with its type name followed by a payload whose TitleName
        // holds the new name.
        Assert.Contains(host.Logs, l => l.StartsWith("Distributed event published: Melteria.Masterdata.Title.TitleUpdatedEto") && l.Contains($"\"TitleName\":\"{name}\""));
    }

    [Fact]
    public async Task Default_title_is_an_existing_title()
    {
        await CreateAsync("title", new { name = "Mrs." });

        // SendRawAsync returns the body whatever the status. The GET that follows passes the
        // returned id to the single-title route.
        var (_, id) = await host.SendRawAsync(HttpMethod.Get, "/api/app/title/default-title");

        await host.SendAsync(HttpMethod.Get, $"/api/app/title/{id.GetString()}");
    }

    [Fact]
    public async Task Default_identity_type_is_the_first_active_one_by_name()
    {
        var tag = Guid.NewGuid().ToString("N")[..8];
        // The inactive type's name sorts just before the active one's, both sharing the tag. The
        // expected answer is the active one, which shows inactive types are passed over.
        await CreateAsync("identity-type", new { code = "P", name = "00000" + tag, isActive = false });
        var active = await CreateAsync("identity-type", new { code = "N", name = "00001" + tag, isActive = true });

        var (_, id) = await host.SendRawAsync(HttpMethod.Get, "/api/app/identity-type/default-identity-type");

        Assert.Equal(active, id.GetGuid());
    }

    /// <summary>
    /// Each case is posted with its required field empty. The expected text names the field first
    /// and then the entity type.
    /// </summary>
    [Theory]
    [InlineData("country", "The CountryName of the Country is required.")]
    [InlineData("state", "The StateName of the State is required.")]
    [InlineData("city", "The CityName of the City is required.")]
    [InlineData("region", "The RegionName of the Region is required.")]
    [InlineData("title", "The Name of the Title is required.")]
    [InlineData("nationality", "The Code of the Nationality is required.")]
    [InlineData("identity-type", "The Code of the IdentityType is required.")]
    [InlineData("currency", "The Code of the Currency is required.")]
    public Task Create_with_an_empty_required_field_answers_400_with_the_required_text(string service, string message)
        => host.AssertRequiredAsync(service, message);
}
