/*
 * Checks currency create/update input so that both Code and Name are non-empty, reporting each
 * failure with one shared localized message template filled with the field name and "Currency".
 */
using FluentValidation;
using Melteria.Masterdata.Localization;
using Microsoft.Extensions.Localization;

namespace Melteria.Masterdata.Currency;

public sealed class CreateUpdateCurrencyDtoValidator : AbstractValidator<CreateUpdateCurrencyDto>
{
    public CreateUpdateCurrencyDtoValidator(IStringLocalizer<MasterdataResource> localizer)
    {
        // WithName sets the property name reported with the failure.
        RuleFor(c => c.Code)
            .NotEmpty()
            .WithMessage(localizer["ErrorCode:Masterdata:412", "Code", "Currency"])
            .WithName("Code")
        ;

        RuleFor(c => c.Name)
            .NotEmpty()
            .WithMessage(localizer["ErrorCode:Masterdata:412", "Name", "Currency"])
            .WithName("Name")
        ;
    }
}
