/*
 * A refund reason holds only its text; Create builds a new instance with the given id and sets the
 * text through the static Update, which returns that same instance.
 */
using Volo.Abp.Domain.Entities;

namespace Melteria.Masterdata.RefundReason;

public class RefundReasonEntity : AggregateRoot<Guid>
{
    public string Text { get; private set; }

    private RefundReasonEntity()
    {
    }

    public static RefundReasonEntity Create(Guid id, string text) => Update(new RefundReasonEntity { Id = id }, text);

    public static RefundReasonEntity Update(RefundReasonEntity refundReason, string text)
    {
        refundReason.Text = text;
        return refundReason;
    }
}
