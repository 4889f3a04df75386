/*
 * Rejects a create or update request whose Code or Name is null, empty or whitespace-only. Both
 * rules share one localized message key, filled with the property name and "Category".
 */
using FluentValidation;
using Melteria.Masterdata.Localization;
using Microsoft.Extensions.Localization;

namespace Melteria.Masterdata.Category;

public sealed class CreateUpdateCategoryDtoValidator : AbstractValidator<CreateUpdateCategoryDto>
{
    public CreateUpdateCategoryDtoValidator(IStringLocalizer<MasterdataResource> localizer)
    {
        RuleFor(c => c.Code)
            .NotEmpty()
            .WithMessage(localizer["ErrorCode:Masterdata:412", nameof(CreateUpdateCategoryDto.Code), "Category"])
            .WithName(nameof(CreateUpdateCategoryDto.Code));

        RuleFor(c => c.Name)
            .NotEmpty()
            .WithMessage(localizer["ErrorCode:Masterdata:412", nameof(CreateUpdateCategoryDto.Name), "Category"])
            .WithName(nameof(CreateUpdateCategoryDto.Name));
    }
}
