/*
 * Validates call reason create and update input: Text must be non-empty, and failures carry a
 * localized message naming the field and entity.
 */
using FluentValidation;
using Melteria.Masterdata.Localization;
using Microsoft.Extensions.Localization;

namespace Melteria.Masterdata.CallCenter
{
    public sealed class CreateUpdateCallReasonDtoValidator : AbstractValidator<CreateUpdateCallReasonDto>
    {
        public CreateUpdateCallReasonDtoValidator(IStringLocalizer<MasterdataResource> localizer)
        {
            // NotEmpty rejects null, empty and whitespace-only text.
            RuleFor(c => c.Text)
                .NotEmpty()
                .WithMessage(localizer["ErrorCode:Masterdata:412", "Text", "Call Reason"])
                .WithName("Text");
        }
    }
}
