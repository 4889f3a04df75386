/*
 * Integration tests for call types, call reasons, and their sub types and sub reasons. Each entity
 * gets full CRUD through the shared helper, and a child read shows its parent's text. Deleting a
 * parent removes only its own children. Each required field answers its own message.
 */
namespace Melteria.Masterdata.Tests;

[Collection(nameof(HostCollection))]
public class CallCenterTests(HostFixture host)
{
    [Fact]
    public Task Call_types_are_created_read_listed_selected_updated_and_deleted()
        => host.CrudAsync("call-type", text => new { text, comment = "c" }, "Text", "Filter", "call-types-select-two-list");

    [Fact]
    public Task Call_reasons_are_created_read_listed_selected_updated_and_deleted()
        => host.CrudAsync("call-reason", text => new { text }, "Text", "Filter", "call-reasons-select-two-list");

    [Fact]
    public async Task Call_sub_types_are_kept_under_their_call_type_and_go_when_it_is_deleted()
    {
        var callTypeId = await host.CreateAsync("call-type", new { text = "Complaint" });
        var otherId = await host.CreateAsync("call-type", new { text = "Inquiry" });
        // The filter prefix carries CallTypeId, so listing and selecting stay within this one call
        // type.
        await host.CrudAsync("call-sub-type", text => new { callTypeId, text }, "Text", $"CallTypeId={callTypeId}&Filter",
            $"call-sub-types-select-two-list?callTypeId={callTypeId}");
        var subTypeId = await host.CreateAsync("call-sub-type", new { callTypeId, text = "Billing" });
        // A sub type under the second call type, to show that deleting the first one leaves it in
        // place.
        var otherSubTypeId = await host.CreateAsync("call-sub-type", new { callTypeId = otherId, text = "Hours" });
        Assert.Equal("Complaint", (await host.SendAsync(HttpMethod.Get, $"/api/app/call-sub-type/{subTypeId}")).GetProperty("callTypeText").GetString());

        await host.SendAsync(HttpMethod.Delete, $"/api/app/call-type/{callTypeId}");

        // Once the parent is deleted, listing by its id counts no sub types.
        Assert.Equal(0, (await host.SendAsync(HttpMethod.Get, $"/api/app/call-sub-type?CallTypeId={callTypeId}")).GetProperty("totalCount").GetInt32());
        // SendRawAsync gives the status without failing, so 200 shows the other type's sub type
        // survived.
        Assert.Equal(200, (await host.SendRawAsync(HttpMethod.Get, $"/api/app/call-sub-type/{otherSubTypeId}")).Status);
    }

    [Fact]
    public async Task Call_sub_reasons_are_kept_under_their_call_reason_and_go_when_it_is_deleted()
    {
        var callReasonId = await host.CreateAsync("call-reason", new { text = "Information" });
        var otherId = await host.CreateAsync("call-reason", new { text = "Appointment" });
        // Same pattern as the sub types, with call reasons as parents and CallReasonId as the
        // scoping filter.
        await host.CrudAsync("call-sub-reason", text => new { callReasonId, text }, "Text", $"CallReasonId={callReasonId}&Filter",
            $"call-sub-reasons-select-two-list?callReasonId={callReasonId}");
        var subReasonId = await host.CreateAsync("call-sub-reason", new { callReasonId, text = "Opening hours" });
        var otherSubReasonId = await host.CreateAsync("call-sub-reason", new { callReasonId = otherId, text = "Reschedule" });
        Assert.Equal("Information", (await host.SendAsync(HttpMethod.Get, $"/api/app/call-sub-reason/{subReasonId}")).GetProperty("callReasonText").GetString());

        await host.SendAsync(HttpMethod.Delete, $"/api/app/call-reason/{callReasonId}");

        Assert.Equal(0, (await host.SendAsync(HttpMethod.Get, $"/api/app/call-sub-reason?CallReasonId={callReasonId}")).GetProperty("totalCount").GetInt32());
        Assert.Equal(200, (await host.SendRawAsync(HttpMethod.Get, $"/api/app/call-sub-reason/{otherSubReasonId}")).Status);
    }

    /// <summary>
    /// Each row pairs an endpoint with the exact text for one empty required field; sub types and
    /// sub reasons each need both their parent id and their text.
    /// </summary>
    [Theory]
    [InlineData("call-type", "The Text of the Call Type is required.")]
    [InlineData("call-sub-type", "The CallTypeId of the Call Sub Type is required.")]
    [InlineData("call-sub-type", "The Text of the Call Sub Type is required.")]
    [InlineData("call-reason", "The Text of the Call Reason is required.")]
    [InlineData("call-sub-reason", "The CallReasonId of the Call Sub Reason is required.")]
    [InlineData("call-sub-reason", "The Text of the Call Sub Reason is required.")]
    public Task An_empty_required_field_answers_400_with_its_text(string service, string message)
        => host.AssertRequiredAsync(service, message);
}
