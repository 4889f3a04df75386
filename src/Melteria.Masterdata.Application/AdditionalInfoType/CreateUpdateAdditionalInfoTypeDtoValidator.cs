/*
 * Rejects a create or update request whose Name is null, empty or whitespace only, giving the
 * localized 412 message filled with the field and entity names.
 */
using FluentValidation;
using Melteria.Masterdata.Localization;
using Microsoft.Extensions.Localization;

namespace Melteria.Masterdata.AdditionalInfoType;
public sealed class CreateUpdateAdditionalInfoTypeDtoValidator : AbstractValidator<CreateUpdateAdditionalInfoTypeDto>
{
    public CreateUpdateAdditionalInfoTypeDtoValidator(IStringLocalizer<MasterdataResource> localizer)
    {
        RuleFor(c => c.Name)
            .NotEmpty()
            .WithMessage(localizer["ErrorCode:Masterdata:412", "Name", "AdditionalInfoType"])
            .WithName("Name");
    }
}
