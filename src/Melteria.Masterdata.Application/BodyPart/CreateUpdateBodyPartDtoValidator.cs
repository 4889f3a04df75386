/*
 * Rejects a body part create or update request unless Code and Name are both non-empty. Each
 * failure carries the same localized 412 message with its own field name and the entity name.
 */
using FluentValidation;
using Melteria.Masterdata.Localization;
using Microsoft.Extensions.Localization;

namespace Melteria.Masterdata.BodyPart;
public sealed class CreateUpdateBodyPartDtoValidator : AbstractValidator<CreateUpdateBodyPartDto>
{
    public CreateUpdateBodyPartDtoValidator(IStringLocalizer<MasterdataResource> localizer)
    {
        RuleFor(c => c.Code)
            .NotEmpty()
            .WithMessage(localizer["ErrorCode:Masterdata:412", "Code", "Body Part"])
            .WithName("Code");
        // Runs separately from the Code rule, so one request can report both errors at once.
        RuleFor(c => c.Name)
            .NotEmpty()
            .WithMessage(localizer["ErrorCode:Masterdata:412", "Name", "Body Part"])
            .WithName("Name");
    }
}
