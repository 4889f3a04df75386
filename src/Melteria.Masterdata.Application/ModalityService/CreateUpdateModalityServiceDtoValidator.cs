/*
 * Validates a CreateModalityServiceDto by requiring ModalityId, ServiceId and TimeConsumed, and
 * reports each failure with the same localized 412 message filled with the field name and
 * "Modality Service".
 */
namespace Melteria.Masterdata.ModalityService;

using FluentValidation;
using Melteria.Masterdata.Localization;
using Microsoft.Extensions.Localization;

public sealed class CreateUpdateModalityServiceDtoValidator : AbstractValidator<CreateModalityServiceDto>
{
    public CreateUpdateModalityServiceDtoValidator(IStringLocalizer<MasterdataResource> localizer)
    {
        RuleFor(c => c.ModalityId)
            .NotEmpty()
                .WithMessage(localizer["ErrorCode:Masterdata:412", "ModalityId", "Modality Service"])
            .WithName("ModalityId");

        RuleFor(c => c.ServiceId)
           .NotEmpty()
               .WithMessage(localizer["ErrorCode:Masterdata:412", "ServiceId", "Modality Service"])
           .WithName("ServiceId");

        // NotEmpty also rejects a value type's default, so a zero or empty value here fails the
        // same way a missing one does.
        RuleFor(c => c.TimeConsumed)
           .NotEmpty()
               .WithMessage(localizer["ErrorCode:Masterdata:412", "TimeConsumed", "Modality Service"])
           .WithName("TimeConsumed");
    }
}
