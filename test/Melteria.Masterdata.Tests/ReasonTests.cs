/*
 * Exercises the refund, discount and cancel reason endpoints of the shared test host. Refund and
 * discount reasons go through the generic CRUD helper, while cancel reasons get their own flow
 * because their lists split on whether a reason is available in orders or in reservations. The
 * collection attribute ties the class to the HostFixture of the HostCollection xUnit collection,
 * so tests share one host and its data, which is why list checks use Contains and DoesNotContain
 * rather than exact counts.
 */
namespace Melteria.Masterdata.Tests;

[Collection(nameof(HostCollection))]
public class ReasonTests(HostFixture host)
{
    [Fact]
    public Task Refund_reasons_are_created_read_listed_selected_exported_updated_and_deleted()
        => host.CrudAsync("refund-reason", text => new { text }, "Text", selectList: "select-two-list", export: true);

    [Fact]
    public Task Discount_reasons_are_created_read_listed_selected_updated_and_deleted()
        => host.CrudAsync("discount-reason", text => new { text }, "Text", selectList: "select-two-list");

    [Fact]
    public async Task Cancel_reasons_are_listed_and_selected_by_order_or_reservation()
    {
        var orderId = await host.CreateAsync("cancel-reason", new { text = "Patient left", avaliableInOrder = true });
        var reservationId = await host.CreateAsync("cancel-reason", new { text = "Doctor absent", avaliableInReservation = true });
        Assert.Equal("Patient left", (await host.SendAsync(HttpMethod.Get, $"/api/app/cancel-reason/{orderId}")).GetProperty("text").GetString());

        // MaxResultCount=1000 keeps the new reason on the first page even when other tests have
        // left cancel reasons in the shared host.
        var orders = await host.SendAsync(HttpMethod.Get, "/api/app/cancel-reason?IsOrder=true&Sorting=Text&MaxResultCount=1000");
        var ids = orders.GetProperty("items").EnumerateArray().Select(i => i.GetProperty("id").GetGuid()).ToList();
        Assert.Contains(orderId, ids);
        Assert.DoesNotContain(reservationId, ids);

        var reservations = await host.SendAsync(HttpMethod.Get, "/api/app/cancel-reason/select-two-list?isOrder=false");
        ids = reservations.EnumerateArray().Select(i => i.GetProperty("id").GetGuid()).ToList();
        Assert.Contains(reservationId, ids);
        Assert.DoesNotContain(orderId, ids);

        // The update body sends only avaliableInReservation, and the assertion expects
        // avaliableInOrder to read false afterwards, so an omitted flag is not carried over from
        // the stored reason.
        var updated = await host.SendAsync(HttpMethod.Put, $"/api/app/cancel-reason/{orderId}", new { text = "Patient gone", avaliableInReservation = true });
        Assert.False(updated.GetProperty("avaliableInOrder").GetBoolean());

        await host.SendAsync(HttpMethod.Delete, $"/api/app/cancel-reason/{orderId}");
        // SendRawAsync hands back the status and body, so the test can read the 404 for the
        // deleted id.
        Assert.Equal(404, (await host.SendRawAsync(HttpMethod.Get, $"/api/app/cancel-reason/{orderId}")).Status);
    }

    [Theory]
    [InlineData("cancel-reason", "The Text of the Cancel Reason is required.")]
    [InlineData("refund-reason", "The Text of the Refund Reason is required.")]
    [InlineData("discount-reason", "The Text of the Discount Reason is required.")]
    public Task An_empty_text_answers_400_with_the_required_text(string service, string message)
        => host.AssertRequiredAsync(service, message);
}
