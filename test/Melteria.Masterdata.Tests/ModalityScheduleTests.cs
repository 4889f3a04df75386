/*
 * Tests the procedure and performer schedules of a modality, first with the scheduling feature off
 * and then with it switched on. ModalityScheduleFeatureTests uses the collection host, where the
 * feature stays off, and checks that schedule endpoints refuse with 403. ModalityScheduleTests
 * gets a host of its own through IClassFixture and enables the feature in its constructor, so the
 * switch does not reach the collection's tests. Change events are counted from the host's log
 * lines that name the event type and the modality id.
 */
using Melteria.Masterdata.LocalEventArgs;
using Melteria.Masterdata.Modality;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Features;

namespace Melteria.Masterdata.Tests;

[Collection(nameof(HostCollection))]
public class ModalityScheduleFeatureTests(HostFixture host)
{
    /// <summary>
    /// Covers a list, an export and a select list; each must be refused with the feature's message.
    /// </summary>
    [Theory]
    [InlineData("GET", "modality-procedure-schedule")]
    [InlineData("POST", "modality-procedure-schedule/export?modalityId=3fa85f64-5717-4562-b3fc-2c963f66afa6")]
    [InlineData("GET", "modality-performer-schedule/performer-select-two-list")]
    public async Task Schedule_calls_answer_403_while_the_feature_is_off(string method, string path)
    {
        var (status, body) = await host.SendRawAsync(new HttpMethod(method), $"/api/app/{path}");

        Assert.Equal(403, status);
        Assert.Equal("The feature ModalityScheduling.Enable is not enabled!", body.GetProperty("error").GetProperty("message").GetString());
    }
}

public class ModalityScheduleTests : IClassFixture<HostFixture>
{
    private const string Procedures = "modality-procedure-schedule";
    private const string Performers = "modality-performer-schedule";
    private readonly HostFixture host;

    public ModalityScheduleTests(HostFixture host)
    {
        this.host = host;
        // Enables the feature on the host's FeatureChecker before the test calls the API. Because
        // it runs in the constructor, it repeats for every test on the same class host.
        host.Services.GetRequiredService<FeatureChecker>().Enable("ModalityScheduling.Enable");
    }

    /// <summary>
    /// Each procedure gets a new random service id. Only day and start vary between calls; end and
    /// capacity stay fixed.
    /// </summary>
    private static object Procedure(Guid modalityId, int day, string start, string serviceName = "CT Head")
        => new { modalityId, serviceId = Guid.NewGuid(), serviceName, day, start, end = "18:00:00", maxCapacityPerHour = 3 };

    /// <summary>
    /// The performer name is built from the user's name and surname, the same form the performer
    /// select list shows.
    /// </summary>
    private static object Performer(Guid modalityId, int day, string start, LocalUserEto user)
        => new { modalityId, performingPhysicianId = user.Id, performerName = $"{user.Name} {user.Surname}", day, start, end = "18:00:00", maxCapacityPerDay = 8 };

    private async Task<List<JsonElement>> ListAsync(string api, Guid modalityId)
        => (await host.SendAsync(HttpMethod.Get, $"/api/app/{api}?ModalityId={modalityId}")).GetProperty("items").EnumerateArray().ToList();

    /// <summary>
    /// Counts log lines that name both the change event type and this modality, so events from
    /// other modalities on the same host are not counted.
    /// </summary>
    private int ChangesPublished(Guid modalityId)
        => host.Logs.Count(l => l.Contains(typeof(ModalityScheduleChangedDistributedEto).FullName!) && l.Contains(modalityId.ToString()));

    /// <summary>
    /// Shared cycle for both schedule kinds under a fresh modality id: three creates, a read, a
    /// list check, an update and a delete, followed by another list check.
    /// </summary>
    private async Task CrudAsync(string api, Func<Guid, int, string, object> body)
    {
        var modalityId = Guid.NewGuid();
        var later = await host.CreateAsync(api, body(modalityId, 2, "08:00:00"));
        var earlier = await host.CreateAsync(api, body(modalityId, 1, "10:00:00"));
        // The creation order differs from the expected list order, which sorts by day and then
        // start: day 1 07:30, day 1 10:00, day 2 08:00.
        var earliest = await host.CreateAsync(api, body(modalityId, 1, "07:30:00"));

        Assert.Equal("08:00:00", (await host.SendAsync(HttpMethod.Get, $"/api/app/{api}/{later}")).GetProperty("start").GetString());
        Assert.Equal(new[] { earliest, earlier, later }, (await ListAsync(api, modalityId)).Select(s => s.GetProperty("id").GetGuid()));

        // Moving the later entry to day 0 makes it sort first.
        var updated = await host.SendAsync(HttpMethod.Put, $"/api/app/{api}/{later}", body(modalityId, 0, "09:15:00"));
        Assert.Equal(0, updated.GetProperty("day").GetInt32());
        await host.SendAsync(HttpMethod.Delete, $"/api/app/{api}/{earlier}");

        Assert.Equal(new[] { later, earliest }, (await ListAsync(api, modalityId)).Select(s => s.GetProperty("id").GetGuid()));
        Assert.Equal(404, (await host.SendRawAsync(HttpMethod.Get, $"/api/app/{api}/{earlier}")).Status);
        // Five events: the three creates, the update and the delete each publish one for this
        // modality.
        Assert.Equal(5, ChangesPublished(modalityId));
    }

    [Fact]
    public async Task Procedure_schedules_are_created_read_listed_by_day_and_start_updated_and_deleted()
        => await CrudAsync(Procedures, (modalityId, day, start) => Procedure(modalityId, day, start));

    [Fact]
    public async Task Performer_schedules_are_created_read_listed_by_day_and_start_updated_and_deleted()
    {
        var user = await host.CreateUserAsync("Performer", "PerformingPhysician");
        await CrudAsync(Performers, (modalityId, day, start) => Performer(modalityId, day, start, user));
    }

    [Fact]
    public async Task Uploading_the_procedure_export_with_a_changed_end_and_a_new_row_replaces_the_schedules()
    {
        var modalityId = Guid.NewGuid();
        var old = await host.CreateAsync(Procedures, Procedure(modalityId, 1, "08:00:00", "CT Head"));
        var workbook = await host.ExportAsync($"/api/app/{Procedures}/export?modalityId={modalityId}");
        var sheet = workbook.GetSheetAt(0);
        Assert.Equal("Procedure Schedule", sheet.SheetName);
        // Columns 0, 2 and 3 hold the service name, start and end, with times written as hours and
        // minutes.
        Assert.Equal(new[] { "CT Head", "08:00", "18:00" }, new[] { 0, 2, 3 }.Select(i => sheet.GetRow(1).GetCell(i).StringCellValue));

        // Changes the end to 13:00 and adds a CT Chest row whose columns 1 and 4 hold numbers and
        // whose column 5 holds a new GUID string.
        sheet.GetRow(1).GetCell(3).SetCellValue("13:00");
        var row = sheet.CreateRow(2);
        row.CreateCell(0).SetCellValue("CT Chest");
        row.CreateCell(1).SetCellValue(4);
        row.CreateCell(2).SetCellValue("09:00");
        row.CreateCell(3).SetCellValue("11:00");
        row.CreateCell(4).SetCellValue(2);
        row.CreateCell(5).SetCellValue(Guid.NewGuid().ToString());

        Assert.True((await host.UploadAsync($"/api/app/{Procedures}/upload?modalityId={modalityId}", workbook)).GetProperty("isSuccess").GetBoolean());

        var schedules = await ListAsync(Procedures, modalityId);
        Assert.Equal(new[] { ("CT Head", "13:00:00"), ("CT Chest", "11:00:00") }, schedules.Select(s => (s.GetProperty("serviceName").GetString(), s.GetProperty("end").GetString())));
        // The upload replaces the schedules instead of editing them: the old id is gone, and the
        // rows come back in upload order with ends in hours, minutes and seconds.
        Assert.DoesNotContain(old, schedules.Select(s => s.GetProperty("id").GetGuid()));
        // Two events: one for the create and one for the whole upload.
        Assert.Equal(2, ChangesPublished(modalityId));
    }

    [Fact]
    public async Task The_performer_list_answers_performing_physicians_and_an_upload_naming_an_unknown_performer_is_refused()
    {
        var user = await host.CreateUserAsync("Physician", "PerformingPhysician");
        var other = await host.CreateUserAsync("Receptionist", "Receptionist");
        // The select list offers users with the performing physician role, with the name plus
        // surname as text, and leaves out a user with another role.
        var performers = (await host.SendAsync(HttpMethod.Get, $"/api/app/{Performers}/performer-select-two-list")).EnumerateArray().ToList();
        Assert.Contains(performers, p => p.GetProperty("id").GetGuid() == user.Id && p.GetProperty("text").GetString() == $"{user.Name} Adel");
        Assert.DoesNotContain(performers, p => p.GetProperty("id").GetGuid() == other.Id);

        var modalityId = Guid.NewGuid();
        await host.CreateAsync(Performers, Performer(modalityId, 1, "08:00:00", user));
        var workbook = await host.ExportAsync($"/api/app/{Performers}/export?modalityId={modalityId}");
        // Column 3 is the end time; after the upload the list shows 12:00:00.
        workbook.GetSheetAt(0).GetRow(1).GetCell(3).SetCellValue("12:00");
        Assert.True((await host.UploadAsync($"/api/app/{Performers}/upload?modalityId={modalityId}", workbook)).GetProperty("isSuccess").GetBoolean());
        Assert.Equal("12:00:00", Assert.Single(await ListAsync(Performers, modalityId)).GetProperty("end").GetString());

        // A row naming no known user is added to the workbook that was already uploaded. The whole
        // upload is then refused, and the stored end stays at 12:00:00.
        var row = workbook.GetSheetAt(0).CreateRow(2);
        row.CreateCell(0).SetCellValue("Nobody Known");
        row.CreateCell(1).SetCellValue(2);
        var result = await host.UploadAsync($"/api/app/{Performers}/upload?modalityId={modalityId}", workbook);

        Assert.False(result.GetProperty("isSuccess").GetBoolean());
        Assert.Equal("The sheet names performers that are not known: Nobody Known.", result.GetProperty("errors")[0].GetString());
        Assert.Equal("12:00:00", Assert.Single(await ListAsync(Performers, modalityId)).GetProperty("end").GetString());
    }
}
