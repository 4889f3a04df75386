/*
 * Validates the create/update payload for a coverage plan service link before it is mapped to
 * domain args. Every failure uses the same localized error key, with the field name and "Coverage
 * Plan Service" as its format arguments.
 */
using FluentValidation;
using Melteria.Masterdata.CoveragePlan;
using Melteria.Masterdata.Localization;
using Microsoft.Extensions.Localization;

namespace Melteria.Masterdata.CoveragePlanService
{
    public class CreateUpdateCoveragePlanServiceDtoValidator : AbstractValidator<CreateUpdateCoveragePlanServiceDto>
    {
        public CreateUpdateCoveragePlanServiceDtoValidator(
            IStringLocalizer<MasterdataResource> localizer)
        {
            // NotEmpty rejects null and also the type's default value, so an unset id fails here.
            RuleFor(c => c.CoveragePlanId)
                .NotEmpty()
                .WithMessage(localizer["ErrorCode:Masterdata:412", "CoveragePlanId", "Coverage Plan Service"])
                .WithName("CoveragePlanId");

            RuleFor(c => c.ServiceId)
                .NotEmpty()
                .WithMessage(localizer["ErrorCode:Masterdata:412", "ServiceId", "Coverage Plan Service"])
                .WithName("ServiceId");

            RuleFor(c => c.ServicePrice)
                .NotNull()
                .WithMessage(localizer["ErrorCode:Masterdata:412", "ServicePrice", "Coverage Plan Service"])
                .WithName("ServicePrice");

            // In FluentValidation, WithMessage applies only to the validator just before it. This
            // means the localized text is used for the range check, while NotNull keeps its
            // default message. The range is inclusive, so 0 and 100 pass but 100.01 fails. The
            // insurance and patient percentages are each checked on their own, with no rule
            // relating the two.
            RuleFor(c => c.InsuranceCoveragePercentage)
                .NotNull()
                .InclusiveBetween(0, 100)
                .WithMessage(localizer["ErrorCode:Masterdata:412", "InsuranceCoveragePercentage", "Coverage Plan Service"])
                .WithName("InsuranceCoveragePercentage");

            // Zero is allowed, and only negative amounts fail.
            RuleFor(c => c.InsuranceCoveragePrice)
                .NotNull()
                .GreaterThanOrEqualTo(0)
                .WithMessage(localizer["ErrorCode:Masterdata:412", "InsuranceCoveragePrice", "Coverage Plan Service"])
                .WithName("InsuranceCoveragePrice");

            RuleFor(c => c.PatientPercentage)
                .NotNull()
                .InclusiveBetween(0, 100)
                .WithMessage(localizer["ErrorCode:Masterdata:412", "PatientPercentage", "Coverage Plan Service"])
                .WithName("PatientPercentage");

            RuleFor(c => c.PatientPrice)
                .NotNull()
                .GreaterThanOrEqualTo(0)
                .WithMessage(localizer["ErrorCode:Masterdata:412", "PatientPrice", "Coverage Plan Service"])
                .WithName("PatientPrice");

            RuleFor(c => c.RefundablePercentage)
                .NotNull()
                .InclusiveBetween(0, 100)
                .WithMessage(localizer["ErrorCode:Masterdata:412", "RefundablePercentage", "Coverage Plan Service"])
                .WithName("RefundablePercentage");
        }
    }
}
