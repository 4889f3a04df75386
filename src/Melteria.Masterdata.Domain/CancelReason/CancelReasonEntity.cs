/*
 * Cancel reasons with a text and two flags for where they are available.
 */
using Volo.Abp.Domain.Entities;

namespace Melteria.Masterdata.CancelReason;

public class CancelReasonEntity : AggregateRoot<Guid>
{
    public string Text { get; private set; }
    public bool AvaliableInOrder { get; private set; }
    public bool AvaliableInReservation { get; private set; }

    private CancelReasonEntity()
    {
    }

    /// <summary>
    /// Create routes through Update, so a new reason and an edited one set the same three fields in
    /// the same way.
    /// </summary>
    public static CancelReasonEntity Create(Guid id, string text, bool avaliableInOrder, bool avaliableInReservation)
        => Update(new CancelReasonEntity { Id = id }, text, avaliableInOrder, avaliableInReservation);

    /// <summary>
    /// Static, mutates the given instance and returns it, so Create can return its result directly.
    /// </summary>
    public static CancelReasonEntity Update(CancelReasonEntity cancelReason, string text, bool avaliableInOrder, bool avaliableInReservation)
    {
        cancelReason.Text = text;
        cancelReason.AvaliableInOrder = avaliableInOrder;
        cancelReason.AvaliableInReservation = avaliableInReservation;
        return cancelReason;
    }
}
