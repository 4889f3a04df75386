/*
 * Holds a discount reason's text. Create sets the id and delegates to Update, a static method that
 * sets the text and returns the same instance.
 */
using Volo.Abp.Domain.Entities;

namespace Melteria.Masterdata.DiscountReason;

public class DiscountReasonEntity : AggregateRoot<Guid>
{
    public string Text { get; private set; }

    private DiscountReasonEntity()
    {
    }

    public static DiscountReasonEntity Create(Guid id, string text) => Update(new DiscountReasonEntity { Id = id }, text);

    public static DiscountReasonEntity Update(DiscountReasonEntity discountReason, string text)
    {
        discountReason.Text = text;
        return discountReason;
    }
}
