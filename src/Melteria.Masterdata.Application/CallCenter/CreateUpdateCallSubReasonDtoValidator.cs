/*
 * Validates create and update input by requiring a parent call reason id and a text. Each failing
 * rule reports a localized error that carries the field name and "Call Sub Reason".
 */
using FluentValidation;
using Melteria.Masterdata.Localization;
using Microsoft.Extensions.Localization;

namespace Melteria.Masterdata.CallCenter
{
    public sealed class CreateUpdateCallSubReasonDtoValidator : AbstractValidator<CreateUpdateCallSubReasonDto>
    {
        public CreateUpdateCallSubReasonDtoValidator(IStringLocalizer<MasterdataResource> localizer)
        {
            // For a Guid, NotEmpty rejects Guid.Empty, so an unset parent id fails validation.
            RuleFor(c => c.CallReasonId)
                .NotEmpty()
                .WithMessage(localizer["ErrorCode:Masterdata:412", "CallReasonId", "Call Sub Reason"])
                .WithName("CallReasonId");

            RuleFor(c => c.Text)
                .NotEmpty()
                .WithMessage(localizer["ErrorCode:Masterdata:412", "Text", "Call Sub Reason"])
                .WithName("Text");
        }
    }
}
