/*
 * Requires a non-empty CityName on city create and update input, reporting a localized 412-coded
 * message that names the field and the City entity.
 */
using Melteria.Masterdata.Localization;
using FluentValidation;
using Microsoft.Extensions.Localization;

namespace Melteria.Masterdata.City;

public sealed class CreateUpdateCityDtoValidator : AbstractValidator<CreateUpdateCityDto>
{
    public CreateUpdateCityDtoValidator(IStringLocalizer<MasterdataResource> localizer)
    {
        RuleFor(c => c.CityName)
            .NotEmpty()
            .WithMessage(localizer["ErrorCode:Masterdata:412", "CityName", "City"])
            .WithName("CityName");

        RuleFor(b => b.CityName)
            .NotEmpty();
    }
}
