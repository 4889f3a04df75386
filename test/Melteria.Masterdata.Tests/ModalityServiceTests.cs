/*
 * Integration tests drive the modality-service HTTP API against the shared host fixture. The
 * static helpers build a service group, then a service in that group, then a modality service
 * linking the service to a modality, and ModalityTests reuses them. Each test makes its own place
 * with a unique prefix, so its names and counts stay apart from other tests on the same host. The
 * tests cover the create-to-delete cycle, the lookups by room, modality and service ids, and an
 * Excel round trip where the exported workbook is edited and uploaded back.
 */
using static Melteria.Masterdata.Tests.ModalityJobs;

namespace Melteria.Masterdata.Tests;

[Collection(nameof(HostCollection))]
public class ModalityServiceTests(HostFixture host)
{
    private const string Api = "/api/app/modality-service";

    /// <summary>
    /// The name serves as both code and name of the group and the service. The service is created
    /// with examGender 2, and the first test reads that value back through the modality service.
    /// </summary>
    public static async Task<Guid> CreateServiceAsync(HostFixture host, string name)
    {
        var group = await host.CreateAsync("service-group", new { code = name, name, isActive = true });
        return await host.CreateAsync("service-service", new { code = name, name, isActive = true, serviceType = 1, examGender = 2, serviceGroupId = group });
    }

    /// <summary>
    /// The default timeConsumed of 15 matters: the refused-upload test expects exactly 15 to
    /// survive.
    /// </summary>
    public static async Task<Guid> CreateModalityServiceAsync(HostFixture host, Guid modalityId, string serviceName, decimal timeConsumed = 15)
        => await host.CreateAsync("modality-service", new { modalityId, serviceId = await CreateServiceAsync(host, serviceName), active = true, timeConsumed });

    /// <summary>
    /// Maps each listed service name of the modality to its time. ToDictionary throws on a repeated
    /// name, so every test gives its services distinct names.
    /// </summary>
    private async Task<Dictionary<string, decimal>> TimesAsync(Guid modalityId)
        => (await host.SendAsync(HttpMethod.Get, $"{Api}?ModalityId={modalityId}")).GetProperty("items").EnumerateArray()
            .ToDictionary(s => s.GetProperty("serviceName").GetString(), s => s.GetProperty("timeConsumed").GetDecimal());

    [Fact]
    public async Task A_modality_service_is_created_read_listed_updated_and_deleted()
    {
        var place = await host.CreatePlaceAsync();
        var modality = await host.CreateModalityAsync(place, "M");
        var service = await CreateServiceAsync(host, $"{place.Prefix} S");

        // The fractional time 15.5 shows that timeConsumed is not limited to whole numbers.
        var created = await host.SendAsync(HttpMethod.Post, Api, new { modalityId = modality, serviceId = service, active = true, timeConsumed = 15.5 });
        var id = created.GetProperty("id").GetGuid();
        var read = await host.SendAsync(HttpMethod.Get, $"{Api}/{id}");
        Assert.Equal($"{place.Prefix} M", read.GetProperty("modalityName").GetString());
        Assert.Equal($"{place.Prefix} S", read.GetProperty("serviceName").GetString());
        // examGender is not sent here; it comes from the linked service, created with 2.
        Assert.Equal(2, read.GetProperty("examGender").GetInt32());
        // All three filters together still match the single row, because the modality is new to
        // this test.
        Assert.Equal(1, (await host.SendAsync(HttpMethod.Get, $"{Api}?ModalityId={modality}&ServiceIds={service}&Active=true")).GetProperty("totalCount").GetInt32());

        var updated = await host.SendAsync(HttpMethod.Put, $"{Api}/{id}", new { active = false, suspensionNotes = "Broken", timeConsumed = 40 });
        Assert.Equal("Broken", updated.GetProperty("suspensionNotes").GetString());
        // After the update sets active to false, the Active=true filter finds nothing, so
        // deactivation drops the row from active listings.
        Assert.Equal(0, (await host.SendAsync(HttpMethod.Get, $"{Api}?ModalityId={modality}&Active=true")).GetProperty("totalCount").GetInt32());

        await host.SendAsync(HttpMethod.Delete, $"{Api}/{id}");
        // The raw send is used because it returns the status, which lets the test check the 404
        // after the delete.
        Assert.Equal(404, (await host.SendRawAsync(HttpMethod.Get, $"{Api}/{id}")).Status);

        // A timeConsumed of 0 counts as missing: the post is refused with 400 and a validation
        // message.
        var (status, body) = await host.SendRawAsync(HttpMethod.Post, Api, new { modalityId = modality, serviceId = service, timeConsumed = 0 });
        Assert.Equal(400, status);
        Assert.Equal("The TimeConsumed of the Modality Service is required.", body.GetProperty("error").GetProperty("validationErrors")[0].GetProperty("message").GetString());
    }

    [Fact]
    public async Task Modality_services_are_found_by_room_and_service_by_modality_and_by_service_ids()
    {
        var place = await host.CreatePlaceAsync();
        var modality = await host.CreateModalityAsync(place, "M");
        var id = await CreateModalityServiceAsync(host, modality, $"{place.Prefix} S");
        // The helper returns only the modality-service id, so the service id is read back from the
        // record.
        var service = (await host.SendAsync(HttpMethod.Get, $"{Api}/{id}")).GetProperty("serviceId").GetGuid();

        // The lookup by room works because the modality was created in place.Room.
        var found = await host.SendAsync(HttpMethod.Get, $"{Api}/modality-service-with-room-and-service-id?roomId={place.Room}&serviceId={service}");
        Assert.Equal(id, found.GetProperty("id").GetGuid());
        // This endpoint returns the ids of the services linked to the modality, not the
        // modality-service ids.
        Assert.Equal(new[] { service }, (await host.SendAsync(HttpMethod.Get, $"{Api}/modality-services-ids?modalityId={modality}")).Deserialize<Guid[]>());
        Assert.Equal(id, Assert.Single((await host.SendAsync(HttpMethod.Get, $"{Api}/room-services?roomId={place.Room}")).EnumerateArray()).GetProperty("id").GetGuid());
        // The reverse lookups go from service ids to the modalities and the modality groups that
        // offer those services.
        Assert.Equal(new[] { modality }, (await host.SendAsync(HttpMethod.Get, $"{Api}/modality-ids-by-service-ids?serviceIds={service}")).Deserialize<Guid[]>());
        Assert.Equal(new[] { place.Group }, (await host.SendAsync(HttpMethod.Get, $"{Api}/modality-group-ids-by-service-ids?serviceIds={service}")).Deserialize<Guid[]>());
    }

    [Fact]
    public async Task The_query_for_a_room_with_no_modality_answers_without_a_value()
    {
        // No modality is created in this room, so no modality service can match.
        var place = await host.CreatePlaceAsync();
        var service = await CreateServiceAsync(host, $"{place.Prefix} S");

        var (status, body) = await host.SendRawAsync(HttpMethod.Get, $"{Api}/modality-service-with-room-and-service-id?roomId={place.Room}&serviceId={service}");

        Assert.Equal(200, status);
        // A miss answers 200 with a null value, not a 404.
        Assert.Equal(JsonValueKind.Null, body.GetProperty("value").ValueKind);
    }

    [Fact]
    public async Task Uploading_the_export_with_a_changed_time_and_a_new_row_updates_and_adds_modality_services()
    {
        var place = await host.CreatePlaceAsync();
        var modality = await host.CreateModalityAsync(place, "M");
        await CreateModalityServiceAsync(host, modality, $"{place.Prefix} Old");
        await CreateServiceAsync(host, $"{place.Prefix} New");

        // Filtering the export by modality gives two sheets: the modality's services, then a list
        // of services.
        var workbook = await host.ExportAsync($"{Api}/export", new { modalityId = modality });
        Assert.Equal(new[] { "Modality Services", "Services" }, new[] { workbook.GetSheetName(0), workbook.GetSheetName(1) });
        var sheet = workbook.GetSheetAt(0);
        // Row 0 is the header. In row 1, column 1 holds the service name, column 2 the time and
        // column 0 the modality name.
        Assert.Equal($"{place.Prefix} Old", sheet.GetRow(1).GetCell(1).StringCellValue);
        // The time goes from the default 15 to 25.
        sheet.GetRow(1).GetCell(2).SetCellValue(25);
        // Row 2 is taken from the exported sheet rather than created, so the test relies on the
        // export already having that row.
        var row = sheet.GetRow(2);
        row.CreateCell(0).SetCellValue($"{place.Prefix} M");
        // The New service exists but has no modality service yet, so this row must be added.
        row.CreateCell(1).SetCellValue($"{place.Prefix} New");
        row.CreateCell(2).SetCellValue(30);

        Assert.True((await host.UploadAsync($"{Api}/upload", workbook)).GetProperty("isSuccess").GetBoolean());

        // The existing row was updated and the new row added: Old 25, New 30.
        Assert.Equal(new Dictionary<string, decimal> { [$"{place.Prefix} Old"] = 25, [$"{place.Prefix} New"] = 30 }, await TimesAsync(modality));
    }

    [Fact]
    public async Task An_upload_naming_two_modalities_is_refused_and_nothing_changes()
    {
        var place = await host.CreatePlaceAsync();
        var modality = await host.CreateModalityAsync(place, "M");
        await CreateModalityServiceAsync(host, modality, $"{place.Prefix} Old");
        var workbook = await host.ExportAsync($"{Api}/export", new { modalityId = modality });
        var sheet = workbook.GetSheetAt(0);
        // The time change to 99 must not be applied, because the whole upload is refused.
        sheet.GetRow(1).GetCell(2).SetCellValue(99);
        // A second modality name in the sheet makes the upload fail.
        sheet.GetRow(2).CreateCell(0).SetCellValue($"{place.Prefix} Other");

        var result = await host.UploadAsync($"{Api}/upload", workbook);

        Assert.False(result.GetProperty("isSuccess").GetBoolean());
        Assert.Equal("The sheet holds more than one modality.", result.GetProperty("errors")[0].GetString());
        // The time is still the default 15, not 99, so nothing from the refused sheet was written.
        Assert.Equal(15, (await TimesAsync(modality))[$"{place.Prefix} Old"]);
    }
}
