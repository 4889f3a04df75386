/*
 * Validates CreateUpdateStateDto with FluentValidation: StateName must not be empty, reported
 * through the localized 412 message filled with StateName and State.
 */
using FluentValidation;
using Melteria.Masterdata.Localization;
using Microsoft.Extensions.Localization;

namespace Melteria.Masterdata.State;

public sealed class CreateUpdateStateDtoValidator : AbstractValidator<CreateUpdateStateDto>
{
    public CreateUpdateStateDtoValidator(IStringLocalizer<MasterdataResource> localizer)
    {
        RuleFor(c => c.StateName)
            .NotEmpty()
            .WithMessage(localizer["ErrorCode:Masterdata:412", "StateName", "State"])
            .WithName("StateName");

        // This second NotEmpty rule falls back to FluentValidation's default message.
        RuleFor(c => c.StateName)
            .NotEmpty();
    }
}
