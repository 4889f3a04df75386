/*
 * Validates CreateUpdateTitleDto with FluentValidation: Name must not be empty, otherwise the
 * error uses the localized 412 message filled with Name and Title.
 */
using FluentValidation;
using Melteria.Masterdata.Localization;
using Microsoft.Extensions.Localization;

namespace Melteria.Masterdata.Title;

public sealed class CreateUpdateTitleDtoValidator : AbstractValidator<CreateUpdateTitleDto>
{
    public CreateUpdateTitleDtoValidator(IStringLocalizer<MasterdataResource> localizer)
    {
        RuleFor(c => c.Name)
            .NotEmpty()
            .WithMessage(localizer["ErrorCode:Masterdata:412", "Name", "Title"])
            .WithName("Name");
    }
}
