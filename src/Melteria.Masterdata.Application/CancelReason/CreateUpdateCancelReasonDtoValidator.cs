/*
 * Validates cancel reason create and update input: Text must be non-empty, and failures carry a
 * localized message naming the field and entity.
 */
using FluentValidation;
using Melteria.Masterdata.Localization;
using Microsoft.Extensions.Localization;

namespace Melteria.Masterdata.CancelReason
{
    public sealed class CreateUpdateCancelReasonDtoValidator : AbstractValidator<CreateUpdateCancelReasonDto>
    {
        public CreateUpdateCancelReasonDtoValidator(IStringLocalizer<MasterdataResource> localizer)
        {
            // NotEmpty rejects null, empty and whitespace-only text.
            RuleFor(c => c.Text)
                .NotEmpty()
                .WithMessage(localizer["ErrorCode:Masterdata:412", "Text", "Cancel Reason"])
                .WithName("Text");
        }
    }
}
