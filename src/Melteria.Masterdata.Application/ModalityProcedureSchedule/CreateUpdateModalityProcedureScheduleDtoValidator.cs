/*
 * Validates the schedule create/update input with FluentValidation. Empty modality id, service id
 * or service name fails with the localized 412 message, which names the field and the
 * ProcedureSchedule entity.
 */
using FluentValidation;
using Melteria.Masterdata.Localization;
using Microsoft.Extensions.Localization;

namespace Melteria.Masterdata.ModalityProcedureSchedule;

public sealed class CreateUpdateModalityProcedureScheduleDtoValidator : AbstractValidator<CreateUpdateModalityProcedureScheduleDto>
{
    public CreateUpdateModalityProcedureScheduleDtoValidator(IStringLocalizer<MasterdataResource> localizer)
    {
        RuleFor(x => x.ModalityId)
            .NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "ModalityId", "ProcedureSchedule"].Value);

        RuleFor(x => x.ServiceId)
            .NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "ServiceId", "ProcedureSchedule"].Value);

        RuleFor(x => x.ServiceName)
            .NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "ServiceName", "ProcedureSchedule"].Value);

        // Day must be from 0 to 6 inclusive. This rule and the two below have no WithMessage, so
        // they use FluentValidation's default messages rather than the localized code.
        RuleFor(x => x.Day)
            .InclusiveBetween((byte)0, (byte)6);

        RuleFor(x => x.MaxCapacityPerHour)
            .GreaterThanOrEqualTo(0);

        // The comparison is strict, so a slot whose End equals its Start fails.
        RuleFor(x => x.End)
            .GreaterThan(x => x.Start);
    }
}
