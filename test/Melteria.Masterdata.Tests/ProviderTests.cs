/*
 * Provider API tests build a full provider payload: an address, branch portal credentials,
 * responsible sales, documents, and extra inputs with drop-down options. SignedInAsync sends user
 * headers and unwraps the value property. Through it the tests see real passwords and the creator
 * name, while anonymous calls through the host see masked passwords. InUnitOfWorkAsync runs
 * repository or DbContext work in a new unit of work and completes it afterwards. The tests use it
 * to set state the API does not expose, such as ExtraProperties and additional-info types, and to
 * read stored rows. One test also changes a configuration setting and restores it in a finally
 * block.
 */
using System.Text.Json.Nodes;
using Melteria.Masterdata.AdditionalInfo;
using Melteria.Masterdata.AdditionalInfoType;
using Melteria.Masterdata.EntityFrameworkCore;
using Melteria.Masterdata.Provider;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using NPOI.XSSF.UserModel;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Uow;

namespace Melteria.Masterdata.Tests;

[Collection(nameof(HostCollection))]
public class ProviderTests(HostFixture host)
{
    private const string Api = "/api/app/provider";

    /// <summary>
    /// A dictionary is used instead of an anonymous object so tests can overwrite or add single
    /// keys, such as isActive, the contract dates or showInListIfNotActive.
    /// </summary>
    private static Dictionary<string, object> Body(string name, bool isActive = true) => new()
    {
        ["name"] = name, ["code"] = name, ["secondaryLanguageName"] = $"{name} 2", ["phoneNumber"] = "+201001234567", ["paymentType"] = 1,
        ["isActive"] = isActive, ["contractStartDate"] = "2025-01-01", ["contractExpireDate"] = "2026-01-01",
        ["address"] = new { cityName = "Dokki", countryName = "Egypt" }, ["portalLoginUserName"] = "portal", ["portalLoginPassword"] = "secret",
        ["branchPortalData"] = new[] { new { branchId = Guid.NewGuid(), branchName = "Dokki", portalData = new[] { new { userName = "dokki", password = "branch-secret" } } } },
        ["responsibleSales"] = new[] { new { userId = Guid.NewGuid(), userFullName = "Sara" } },
        ["documents"] = new[] { new { text = "ID card", description = "National ID", required = true, document = "id.pdf" } },
        ["extraInputs"] = new object[]
        {
            new { fieldName = "Policy", fieldType = 1 },
            new { fieldName = "Tier", fieldType = 4, ddlOptions = new[] { new { optionId = 1, optionValue = "Gold" }, new { optionId = 2, optionValue = "Silver" } } },
        },
    };

    private Task<Guid> CreateAsync(Dictionary<string, object> body) => host.CreateAsync("provider", body);

    /// <summary>
    /// The random X-User-Id and the X-User-Name of admin mark the caller as signed in. The creator
    /// name in the provider logs comes from that name.
    /// </summary>
    private async Task<JsonElement> SignedInAsync(HttpMethod method, string url, object body = null)
    {
        var request = new HttpRequestMessage(method, url) { Content = body == null ? null : JsonContent.Create(body) };
        request.Headers.Add("X-User-Id", Guid.NewGuid().ToString());
        request.Headers.Add("X-User-Name", "admin");
        using var response = await host.CreateClient().SendAsync(request);
        var json = await response.Content.ReadFromJsonAsync<JsonElement>();
        // A failed call shows the response body as the assertion message.
        Assert.True(response.IsSuccessStatusCode, json.ToString());
        // The useful payload sits under a value property of the response.
        return json.GetProperty("value");
    }

    private async Task InUnitOfWorkAsync(Func<IServiceProvider, IUnitOfWork, Task> action)
    {
        // requiresNew keeps the work out of any surrounding unit of work. Changes are saved only
        // by CompleteAsync, so an action that throws leaves the unit of work disposed without
        // completing.
        using var unitOfWork = host.Services.GetRequiredService<IUnitOfWorkManager>().Begin(requiresNew: true);
        await action(host.Services, unitOfWork);
        await unitOfWork.CompleteAsync();
    }

    /// <summary>
    /// The property defaults to "text", the field that select-list items carry.
    /// </summary>
    private static IEnumerable<string> Texts(JsonElement items, string property = "text")
        => items.EnumerateArray().Select(i => i.GetProperty(property).GetString());

    [Fact]
    public async Task Providers_are_created_read_listed_exported_found_by_name_and_deleted()
    {
        var prefix = Unique();
        // B is created before A, so the paging check below depends on sorting by name.
        var id = await CreateAsync(Body($"{prefix}B"));
        await CreateAsync(Body($"{prefix}A"));

        // Read while signed in, so the portal passwords come back unmasked.
        var read = await SignedInAsync(HttpMethod.Get, $"{Api}/{id}");
        Assert.Equal(("Dokki", "2026-01-01", "secret"), (read.GetProperty("address").GetProperty("cityName").GetString(),
            read.GetProperty("contractExpireDate").GetString(), read.GetProperty("portalLoginPassword").GetString()));
        // Extra inputs are compared after sorting, since their order is not asserted.
        Assert.Equal(["Policy", "Tier"], Texts(read.GetProperty("extraInputs"), "fieldName").Order());
        var tier = read.GetProperty("extraInputs").EnumerateArray().Single(e => e.GetProperty("fieldName").GetString() == "Tier");
        Assert.Equal(["Gold", "Silver"], Texts(tier.GetProperty("ddlOptions"), "optionValue"));
        Assert.Equal("branch-secret", read.GetProperty("branchPortalData")[0].GetProperty("portalData")[0].GetProperty("password").GetString());
        Assert.Equal("ID card", read.GetProperty("documents")[0].GetProperty("text").GetString());

        // Sorted by name, skipping one with a page size of one leaves only B out of a total of 2.
        var page = await host.SendAsync(HttpMethod.Get, $"{Api}?Name={prefix}&Sorting=Name&SkipCount=1&MaxResultCount=1");
        Assert.Equal(2, page.GetProperty("totalCount").GetInt32());
        Assert.Equal($"{prefix}B", page.GetProperty("items")[0].GetProperty("name").GetString());

        using (var response = await host.CreateClient().PostAsJsonAsync($"{Api}/export", new { name = prefix }))
        {
            response.EnsureSuccessStatusCode();
            // The export body is read straight into an XSSF workbook.
            var sheet = new XSSFWorkbook(await response.Content.ReadAsStreamAsync()).GetSheetAt(0);
            // Row 0 holds headers, Name in column 0 and Phone Number in column 2. LastRowNum of 2
            // means the two providers after the zero-based header.
            Assert.Equal(("Name", "Phone Number", 2), (sheet.GetRow(0).GetCell(0).StringCellValue, sheet.GetRow(0).GetCell(2).StringCellValue, sheet.LastRowNum));
        }

        // The term has outer spaces and an upper-cased prefix, yet it matches only B. The search
        // therefore ignores case and surrounding spaces, and the trailing b excludes A.
        var found = await host.SendAsync(HttpMethod.Get, $"{Api}/provider-names-for-auto-complete?term= {prefix.ToUpper()}b ");
        Assert.Equal(id, Assert.Single(found.GetProperty("results").EnumerateArray()).GetProperty("id").GetGuid());

        await host.SendAsync(HttpMethod.Delete, $"{Api}/{id}");
        Assert.Equal(404, (await host.SendRawAsync(HttpMethod.Get, $"{Api}/{id}")).Status);
    }

    [Fact]
    public async Task Passwords_are_masked_for_an_anonymous_caller_and_update_keeps_the_stored_ones()
    {
        var id = await CreateAsync(Body(Unique()));
        // The for-update endpoint gives a signed-in caller the real password.
        Assert.Equal("secret", (await SignedInAsync(HttpMethod.Get, $"{Api}/{id}/provider-for-update")).GetProperty("portalLoginPassword").GetString());
        var read = await host.SendAsync(HttpMethod.Get, $"{Api}/{id}");
        // An anonymous read masks both the provider password and the nested branch portal password
        // with eight asterisks.
        Assert.Equal(("********", "********"), (read.GetProperty("portalLoginPassword").GetString(), read.GetProperty("branchPortalData")[0].GetProperty("portalData")[0].GetProperty("password").GetString()));
        // The list endpoint masks the password as well.
        Assert.Equal("********", (await host.SendAsync(HttpMethod.Get, $"{Api}?Name={read.GetProperty("name").GetString()}")).GetProperty("items")[0].GetProperty("portalLoginPassword").GetString());

        // The update form is fetched anonymously, so its passwords are masks, and the same form is
        // edited and sent back.
        var form = JsonNode.Parse((await host.SendAsync(HttpMethod.Get, $"{Api}/{id}/provider-for-update")).GetRawText())!;
        Assert.Equal("********", (string)form["portalLoginPassword"]);
        Assert.Equal("********", (string)form["branchPortalData"]![0]!["portalData"]![0]!["password"]);

        var name = Unique();
        form["name"] = name;
        var tier = form["extraInputs"]!.AsArray().Single(e => (string)e!["fieldName"] == "Tier")!;
        // Adds a third drop-down option to Tier.
        tier["ddlOptions"]!.AsArray().Add(new JsonObject { ["optionId"] = 3, ["optionValue"] = "Bronze" });
        form["extraInputs"]!.AsArray().Single(e => (string)e!["fieldName"] == "Policy")!["isHidden"] = true;
        // The update response is masked too.
        Assert.Equal("********", (await host.SendAsync(HttpMethod.Put, $"{Api}/{id}", form)).GetProperty("portalLoginPassword").GetString());

        read = await SignedInAsync(HttpMethod.Get, $"{Api}/{id}");
        // The stored password is kept because the mask sent back is not saved over it.
        Assert.Equal((name, "secret"), (read.GetProperty("name").GetString(), read.GetProperty("portalLoginPassword").GetString()));
        Assert.Equal("branch-secret", read.GetProperty("branchPortalData")[0].GetProperty("portalData")[0].GetProperty("password").GetString());
        var inputs = read.GetProperty("extraInputs").EnumerateArray().ToDictionary(e => e.GetProperty("fieldName").GetString());
        // Still two extra inputs, so the update changed the existing inputs instead of adding
        // copies.
        Assert.Equal(2, inputs.Count);
        Assert.True(inputs["Policy"].GetProperty("isHidden").GetBoolean());
        Assert.Equal(["Bronze", "Gold", "Silver"], Texts(inputs["Tier"].GetProperty("ddlOptions"), "optionValue").Order());

        // Changing the portal user name means the mask no longer pairs with a stored password for
        // that branch and user name, so the update is refused.
        form["branchPortalData"]![0]!["portalData"]![0]!["userName"] = "someone-else";
        var (_, refused) = await host.SendRawAsync(HttpMethod.Put, $"{Api}/{id}", form);
        Assert.Equal("A masked portal password has no stored password for its branch and user name.", refused.GetProperty("errors")[0].GetString());
    }

    [Fact]
    public async Task Select_list_shows_an_inactive_provider_only_when_it_asks_to_be_shown()
    {
        var active = await CreateAsync(Body(Unique()));
        // Inactive without the show flag, this provider must stay out of the select list.
        var hidden = await CreateAsync(Body(Unique(), isActive: false));
        var shownBody = Body(Unique(), isActive: false);
        shownBody["showInListIfNotActive"] = true;
        // Inactive but flagged with showInListIfNotActive, this provider must appear.
        var shown = await CreateAsync(shownBody);

        var ids = (await host.SendAsync(HttpMethod.Get, $"{Api}/providers-select-two-list")).EnumerateArray().Select(i => i.GetProperty("id").GetGuid()).ToList();

        Assert.Contains(active, ids);
        Assert.Contains(shown, ids);
        Assert.DoesNotContain(hidden, ids);
    }

    [Fact]
    public async Task Deactivation_and_activation_are_kept_in_the_provider_logs()
    {
        var id = await CreateAsync(Body(Unique()));

        // Each action answers with the provider's new isActive state.
        Assert.False((await SignedInAsync(HttpMethod.Post, $"{Api}/{id}/deactivate-provider")).GetProperty("isActive").GetBoolean());
        Assert.True((await SignedInAsync(HttpMethod.Post, $"{Api}/{id}/activate-provider")).GetProperty("isActive").GetBoolean());

        // Sorted by creation time, skipping one leaves the deactivation and activation entries out
        // of three in total.
        var logs = await host.SendAsync(HttpMethod.Get, $"{Api}/provider-logs-list?ProviderId={id}&Sorting=CreationTime&MaxResultCount=2&SkipCount=1");
        Assert.Equal(3, logs.GetProperty("totalCount").GetInt32());
        Assert.Equal(["Provider deactivated", "Provider activated"], Texts(logs.GetProperty("items"), "actionDescription"));
        // The creator name comes from the X-User-Name header that SignedInAsync sends.
        Assert.Equal("admin", logs.GetProperty("items")[0].GetProperty("creatorName").GetString());
    }

    [Fact]
    public async Task Documents_extra_inputs_and_their_drop_down_options_are_read_by_provider()
    {
        var first = await CreateAsync(Body(Unique()));
        var second = await CreateAsync(Body(Unique()));

        var documents = await host.SendAsync(HttpMethod.Get, $"{Api}/{first}/documents-by-provider-id");
        Assert.Equal("National ID", documents.GetProperty("documents")[0].GetProperty("description").GetString());
        Assert.Equal(2, (await host.SendAsync(HttpMethod.Get, $"{Api}/{first}/extra-inputs-by-provider-id")).GetArrayLength());
        // Two providers built from the same body give two extra inputs each, four in all.
        Assert.Equal(4, (await host.SendAsync(HttpMethod.Get, $"{Api}/extra-inputs-by-provider-ids?ids={first}&ids={second}")).GetArrayLength());

        var inputs = await host.SendAsync(HttpMethod.Get, $"{Api}/{first}/provider-extra-inputs-select-two-list-by-provider-id");
        Assert.Equal(["Policy", "Tier"], Texts(inputs).Order());
        // The extra-input id is read as a number and used to fetch that input's drop-down options.
        var tierId = inputs.EnumerateArray().Single(i => i.GetProperty("text").GetString() == "Tier").GetProperty("id").GetInt64();
        var options = await host.SendAsync(HttpMethod.Get, $"{Api}/{tierId}/extra-input-ddloptions-select-two-list-by-extra-input-id");
        Assert.Equal(["Gold", "Silver"], Texts(options).Order());
    }

    [Fact]
    public async Task The_referring_physician_provider_is_the_active_one_marked_in_its_extra_properties()
    {
        var id = await CreateAsync(Body(Unique()));
        // No provider is marked yet, so the endpoint yields an element of kind Undefined.
        Assert.Equal(JsonValueKind.Undefined, (await host.SendAsync(HttpMethod.Get, $"{Api}/referring-physician-provider")).ValueKind);

        // Raw SQL sets the JSON in ExtraProperties. The doubled braces give literal braces, and
        // ExecuteSqlAsync sends the interpolated id as a parameter.
        await InUnitOfWorkAsync((_, unitOfWork) => unitOfWork.GetOrCreateDbContext(typeof(MasterdataDbContext)).Database
            .ExecuteSqlAsync($"UPDATE \"Providers\" SET \"ExtraProperties\" = '{{\"ReferringPhysician\": true}}' WHERE \"Id\" = {id}"));

        Assert.Equal(id, (await host.SendAsync(HttpMethod.Get, $"{Api}/referring-physician-provider")).GetProperty("id").GetGuid());

        // The entity loaded through the repository is changed in memory. Completing the unit of
        // work saves the flag as false, which unmarks the provider again.
        await InUnitOfWorkAsync(async (services, _) => (await services.GetRequiredService<IRepository<ProviderEntity, Guid>>().GetAsync(id)).ExtraProperties["ReferringPhysician"] = false);
        Assert.Equal(JsonValueKind.Undefined, (await host.SendAsync(HttpMethod.Get, $"{Api}/referring-physician-provider")).ValueKind);
    }

    [Fact]
    public async Task A_contract_expiring_before_it_starts_answers_400_with_the_414_text()
    {
        var body = Body(Unique());
        // This expiry date lies before the start date from Body.
        body["contractExpireDate"] = "2024-12-31";

        var (status, response) = await host.SendRawAsync(HttpMethod.Post, Api, body);

        Assert.Equal(400, status);
        // Exactly one validation error is expected.
        Assert.Equal("The ContractExpireDate must be greater than the ContractStartDate.",
            Assert.Single(response.GetProperty("error").GetProperty("validationErrors").EnumerateArray()).GetProperty("message").GetString());
    }

    [Fact]
    public async Task A_phone_number_not_matching_the_mobile_number_setting_is_refused()
    {
        var configuration = host.Services.GetRequiredService<IConfiguration>();
        // The regex is set on the live configuration, where the settings read it. It requires +20
        // followed by ten digits, which the default phone number in Body meets.
        configuration["Settings:Masterdata.MobileNumberRegex"] = @"^\+20\d{10}$";
        try
        {
            var body = Body(Unique());
            body["phoneNumber"] = "12345";
            var (_, refused) = await host.SendRawAsync(HttpMethod.Post, Api, body);
            Assert.Equal("The phone number is not valid.", refused.GetProperty("errors")[0].GetString());
            // Nothing is listed under the refused provider's name, so it was not created.
            Assert.Empty(Texts((await host.SendAsync(HttpMethod.Get, $"{Api}?Name={body["name"]}")).GetProperty("items"), "name"));

            // A provider with the default phone number is still accepted under this regex.
            await CreateAsync(Body(Unique()));
        }
        finally
        {
            // The setting is cleared in finally so other tests on the shared host are not held to
            // the regex.
            configuration["Settings:Masterdata.MobileNumberRegex"] = null;
        }
    }

    [Fact]
    public async Task Additional_info_values_are_kept_by_the_additional_info_handlers()
    {
        var typeId = Guid.NewGuid();
        // Additional-info type rows are inserted directly, as they have no API in these tests.
        await InUnitOfWorkAsync((services, _) => services.GetRequiredService<IRepository<AdditionalInfoTypeEntity, Guid>>().InsertAsync(AdditionalInfoTypeEntity.Create(typeId, "Tax Number")));
        async Task<List<AdditionalInfoEntity>> RowsAsync(Guid providerId)
        {
            List<AdditionalInfoEntity> rows = null;
            // Additional-info rows point to their provider through EntityTypeId.
            await InUnitOfWorkAsync(async (services, _) => rows = await services.GetRequiredService<IRepository<AdditionalInfoEntity, Guid>>().GetListAsync(x => x.EntityTypeId == providerId));
            return rows;
        }
        Dictionary<string, object> Info(string name, string value)
        {
            var body = Body(name);
            // A null value sends a null additionalInfo, which the last step uses to remove the
            // rows.
            body["additionalInfo"] = value == null ? null : new[] { new { additionalInfoTypeId = typeId, additionalInfoValue = value } };
            return body;
        }

        var name = Unique();
        var id = await CreateAsync(Info(name, "123"));
        var row = Assert.Single(await RowsAsync(id));
        // The stored row holds the entity type code, a copy of the type name, and the value.
        Assert.Equal(("I", "Tax Number", "123"), (row.EntityType, row.AdditionalInfoTypeName, row.AdditionalInfoValue));

        await host.SendAsync(HttpMethod.Put, $"{Api}/{id}", Info(name, "456"));
        // An update with a new value changes the one row instead of adding a second.
        Assert.Equal("456", Assert.Single(await RowsAsync(id)).AdditionalInfoValue);
        Assert.Equal("Tax Number", (await host.SendAsync(HttpMethod.Get, $"{Api}/{id}")).GetProperty("additionalInfo")[0].GetProperty("additionalInfoTypeName").GetString());

        await host.SendAsync(HttpMethod.Put, $"{Api}/{id}", Info(name, null));
        // Sending null for additionalInfo deletes the provider's rows.
        Assert.Empty(await RowsAsync(id));
    }
}
