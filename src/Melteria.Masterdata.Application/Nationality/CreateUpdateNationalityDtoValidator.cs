/*
 * Requires Code and Name on a CreateUpdateNationalityDto and reports each missing one through the
 * localized 412 error with the field name and "Nationality"; other fields are not checked.
 */
namespace Melteria.Masterdata.Nationality;

using FluentValidation;
using Melteria.Masterdata.Localization;
using Microsoft.Extensions.Localization;

public sealed class CreateUpdateNationalityDtoValidator : AbstractValidator<CreateUpdateNationalityDto>
{
    public CreateUpdateNationalityDtoValidator(IStringLocalizer<MasterdataResource> localizer)
    {
        RuleFor(c => c.Code)
            .NotEmpty()
                .WithMessage(localizer["ErrorCode:Masterdata:412", "Code", "Nationality"])
            .WithName("Code");

        RuleFor(c => c.Name)
           .NotEmpty()
               .WithMessage(localizer["ErrorCode:Masterdata:412", "Name", "Nationality"])
           .WithName("Name");
    }
}
