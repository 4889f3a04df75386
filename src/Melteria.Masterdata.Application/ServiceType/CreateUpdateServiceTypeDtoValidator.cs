/*
 * Rejects a service type create or update request whose Code or Name is empty. Both rules use the
 * same localized message entry, filled with the field name and "Service Type".
 */
using FluentValidation;
using Melteria.Masterdata.Localization;
using Microsoft.Extensions.Localization;

namespace Melteria.Masterdata.ServiceType;

public sealed class CreateUpdateServiceTypeDtoValidator : AbstractValidator<CreateUpdateServiceTypeDto>
{
    public CreateUpdateServiceTypeDtoValidator(IStringLocalizer<MasterdataResource> localizer)
    {
        RuleFor(c => c.Code)
            .NotEmpty()
            .WithMessage(localizer["ErrorCode:Masterdata:412", "Code", "Service Type"])
            .WithName("Code");

        RuleFor(c => c.Name)
            .NotEmpty()
            .WithMessage(localizer["ErrorCode:Masterdata:412", "Name", "Service Type"])
            .WithName("Name");
    }
}
