/*
 * Rejects a service group create or update request whose Code or Name is null, empty or
 * whitespace. Each failure uses the same localized message template, filled with the field name
 * and the entity label.
 */
using FluentValidation;
using Melteria.Masterdata.Localization;
using Microsoft.Extensions.Localization;

namespace Melteria.Masterdata.ServiceGroup;

public sealed class CreateUpdateServiceGroupDtoValidator : AbstractValidator<CreateUpdateServiceGroupDto>
{
    public CreateUpdateServiceGroupDtoValidator(IStringLocalizer<MasterdataResource> localizer)
    {
        RuleFor(c => c.Code)
            .NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "Code", "Service Group"])
            .WithName("Code");
        RuleFor(c => c.Name)
            .NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "Name", "Service Group"])
            .WithName("Name");
    }
}
