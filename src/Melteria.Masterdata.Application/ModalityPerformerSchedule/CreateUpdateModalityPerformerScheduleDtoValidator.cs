/*
 * Validates schedule input with FluentValidation: both ids and the name must be non-empty, each
 * failing with a localized message naming the field, while day, capacity and the time span get
 * range checks.
 */
using FluentValidation;
using Melteria.Masterdata.Localization;
using Microsoft.Extensions.Localization;

namespace Melteria.Masterdata.ModalityPerformerSchedule;

public sealed class CreateUpdateModalityPerformerScheduleDtoValidator
    : AbstractValidator<CreateUpdateModalityPerformerScheduleDto>
{
    public CreateUpdateModalityPerformerScheduleDtoValidator(IStringLocalizer<MasterdataResource> localizer)
    {
        RuleFor(x => x.ModalityId)
            .NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "ModalityId", "PerformerSchedule"]);

        RuleFor(x => x.PerformingPhysicianId)
            .NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "PerformingPhysicianId", "PerformerSchedule"]);

        RuleFor(x => x.PerformerName)
            .NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "PerformerName", "PerformerSchedule"]);

        // Only 0 through 6 pass, and the upload turns days outside 0–255 into 255 so that they
        // fail here.
        RuleFor(x => x.Day).InclusiveBetween((byte)0, (byte)6);
        RuleFor(x => x.MaxCapacityPerDay).GreaterThanOrEqualTo(0);
        // Equal times fail too, so a slot from 08:00 to 08:00 is rejected.
        RuleFor(x => x.End).GreaterThan(x => x.Start);
    }
}
