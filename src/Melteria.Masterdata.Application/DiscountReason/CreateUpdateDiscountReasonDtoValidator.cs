/*
 * Rejects discount reason create/update input whose Text is empty, using the shared localized
 * required-field message filled with "Text" and "Discount Reason".
 */
using FluentValidation;
using Melteria.Masterdata.Localization;
using Microsoft.Extensions.Localization;

namespace Melteria.Masterdata.DiscountReason;

public sealed class CreateUpdateDiscountReasonDtoValidator : AbstractValidator<CreateUpdateDiscountReasonDto>
{
    public CreateUpdateDiscountReasonDtoValidator(IStringLocalizer<MasterdataResource> localizer)
    {
        RuleFor(c => c.Text)
            .NotEmpty()
            .WithMessage(localizer["ErrorCode:Masterdata:412", "Text", "Discount Reason"])
            .WithName("Text")
        ;
    }
}
