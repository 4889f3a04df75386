/*
 * Validates refund-reason create and update input, rejecting an empty Text with a localized
 * message.
 */
using FluentValidation;
using Melteria.Masterdata.Localization;
using Microsoft.Extensions.Localization;

namespace Melteria.Masterdata.RefundReason;

public sealed class CreateUpdateRefundReasonDtoValidator : AbstractValidator<CreateUpdateRefundReasonDto>
{
    public CreateUpdateRefundReasonDtoValidator(IStringLocalizer<MasterdataResource> localizer)
    {
        // The localizer formats the keyed message with "Text" and "Refund Reason" as its two
        // arguments.
        RuleFor(c => c.Text).NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "Text", "Refund Reason"]).WithName("Text");
    }
}
