/*
 * Rejects classification create or update input whose Code or Name is empty. Each failure gets a
 * localized 412-coded message that names the field and the Classification entity.
 */
using FluentValidation;
using Microsoft.Extensions.Localization;
using Melteria.Masterdata.Localization;

namespace Melteria.Masterdata.Classification;

public sealed class CreateUpdateClassificationDtoValidator: AbstractValidator<CreateUpdateClassificationDto>
{
    public CreateUpdateClassificationDtoValidator(IStringLocalizer<MasterdataResource> localizer)
    {
        RuleFor(c => c.Code)
            .NotEmpty()
            .WithMessage(localizer["ErrorCode:Masterdata:412", "Code", "Classification"])
            .WithName("Code");
        
        RuleFor(c => c.Name)
            .NotEmpty()
            .WithMessage(localizer["ErrorCode:Masterdata:412", "Name", "Classification"])
            .WithName("Name");
    }
}
