/*
 * Rejects a create or update request for a call sub type when CallTypeId is Guid.Empty or Text is
 * null, empty or whitespace. The localized message receives the field name and the entity label.
 */
using FluentValidation;
using Melteria.Masterdata.CallCenter.Application.Contracts;
using Melteria.Masterdata.Localization;
using Microsoft.Extensions.Localization;

namespace Melteria.Masterdata.CallCenter
{
    public sealed class CreateUpdateCallSubTypeDtoValidator : AbstractValidator<CreateUpdateCallSubTypeDto>
    {
        public CreateUpdateCallSubTypeDtoValidator(IStringLocalizer<MasterdataResource> localizer)
        {
            RuleFor(c => c.CallTypeId).NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "CallTypeId", "Call Sub Type"]).WithName("CallTypeId");
            RuleFor(c => c.Text).NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "Text", "Call Sub Type"]).WithName("Text");
        }
    }
}
