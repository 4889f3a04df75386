/*
 * Rejects a create or update request for a call type whose Text is null, empty or whitespace,
 * using the same localized message key as the sub type validator.
 */
using FluentValidation;
using Melteria.Masterdata.CallCenter.Application.Contracts;
using Melteria.Masterdata.Localization;
using Microsoft.Extensions.Localization;

namespace Melteria.Masterdata.CallCenter
{
    public sealed class CreateUpdateCallTypeDtoValidator : AbstractValidator<CreateUpdateCallTypeDto>
    {
        public CreateUpdateCallTypeDtoValidator(IStringLocalizer<MasterdataResource> localizer)
        {
            RuleFor(c => c.Text).NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "Text", "Call Type"]).WithName("Text");
        }
    }
}
