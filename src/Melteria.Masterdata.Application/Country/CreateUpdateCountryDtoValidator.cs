/*
 * FluentValidation rules for country create and update input, requiring a country name.
 */
using FluentValidation;
using Melteria.Masterdata.Localization;
using Microsoft.Extensions.Localization;

namespace Melteria.Masterdata.Country;

public sealed class CreateUpdateCountryDtoValidator : AbstractValidator<CreateUpdateCountryDto>
{
    public CreateUpdateCountryDtoValidator(IStringLocalizer<MasterdataResource> localizer)
    {
        // NotEmpty rejects null, empty and whitespace-only names, and the localized message
        // receives the property name and "Country" as arguments.
        RuleFor(c => c.CountryName)
            .NotEmpty()
            .WithMessage(localizer["ErrorCode:Masterdata:412", nameof(CountryDto.CountryName), "Country"])
            .WithName(nameof(CreateUpdateCountryDto.CountryName));
    }
}
