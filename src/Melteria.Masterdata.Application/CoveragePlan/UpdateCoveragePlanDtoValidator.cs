/*
 * Validates a coverage plan update request with FluentValidation and builds its error messages
 * from the localized resource. Required fields share one error code, with the property name and
 * entity label as arguments. Numeric limits must be zero or more. Each of the three optional
 * related-plan blocks must carry percentages from 0 to 100 when present, and an attached price
 * approval template must be a .docx file.
 */
using FluentValidation;
using Melteria.Masterdata.Localization;
using Microsoft.Extensions.Localization;
using System;

namespace Melteria.Masterdata.CoveragePlan
{
    public class UpdateCoveragePlanDtoValidator : AbstractValidator<UpdateCoveragePlanDto>
    {
        public UpdateCoveragePlanDtoValidator(IStringLocalizer<MasterdataResource> localizer)
        {
            RuleFor(c => c.Name)
                .NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "Name", "Coverage Plan"])
                .WithName("Name");

            // Zero passes these GreaterThanOrEqualTo(0) checks, so a limit of 0 is accepted while
            // -1 fails with the 412 message.
            RuleFor(c => c.MaximumRequestLimitPerPatient)
                .GreaterThanOrEqualTo(0).WithMessage(localizer["ErrorCode:Masterdata:412", "MaximumRequestLimitPerPatient", "Coverage Plan"])
                .WithName("MaximumRequestLimitPerPatient");

            RuleFor(c => c.MaximumCoverageLimitPerRequest)
                .GreaterThanOrEqualTo(0).WithMessage(localizer["ErrorCode:Masterdata:412", "MaximumCoverageLimitPerRequest", "Coverage Plan"])
                .WithName("MaximumCoverageLimitPerRequest");

            RuleFor(c => c.MaximumCoverageLimitPatientPerMonth)
                .GreaterThanOrEqualTo(0).WithMessage(localizer["ErrorCode:Masterdata:412", "MaximumCoverageLimitPatientPerMonth", "Coverage Plan"])
                .WithName("MaximumCoverageLimitPatientPerMonth");

            RuleFor(c => c.MaximumCoverageLimitPatientPerYear)
                .GreaterThanOrEqualTo(0).WithMessage(localizer["ErrorCode:Masterdata:412", "MaximumCoverageLimitPatientPerYear", "Coverage Plan"])
                .WithName("MaximumCoverageLimitPatientPerYear");

            RuleFor(c => c.MaximumServicesNumber)
                .GreaterThanOrEqualTo(0).WithMessage(localizer["ErrorCode:Masterdata:412", "MaximumServicesNumber", "Coverage Plan"])
                .WithName("MaximumServicesNumber");

            RuleFor(c => c.CurrencyId)
                .NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "CurrencyId", "Coverage Plan"])
                .WithName("CurrencyId");

            // For a collection, NotEmpty fails on null or on zero items, so at least one branch id
            // is required.
            RuleFor(c => c.BranchIds)
                .NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "BranchIds", "Coverage Plan"])
                .WithName("BranchIds");

            #region complementary and last complementary coverage plan

            // The When guards stop the nested rules from reading members of a null block; without
            // them, a missing parent plan would throw instead of being skipped.
            When(c => c.ParentCoveragePlan != null, () =>
            {
                // These nested rules set no custom message, so failures get FluentValidation's
                // default text. Both 0 and 100 pass, while 101 fails.
                RuleFor(c => c.ParentCoveragePlan.CoveragePercentage)
                .NotNull()
                .InclusiveBetween(0, 100);

                RuleFor(c => c.ParentCoveragePlan.Percentage)
                .NotNull()
                .InclusiveBetween(0, 100);
            });

            When(c => c.ComplementaryCoveragePlan != null, () =>
            {
                RuleFor(c => c.ComplementaryCoveragePlan.CoveragePercentage)
                .NotNull()
                .InclusiveBetween(0, 100);

                RuleFor(c => c.ComplementaryCoveragePlan.Percentage)
                .NotNull()
                .InclusiveBetween(0, 100);
            });

            When(c => c.LastComplementaryCoveragePlan != null, () =>
            {
                RuleFor(c => c.LastComplementaryCoveragePlan.CoveragePercentage)
               .NotNull()
               .InclusiveBetween(0, 100);

                RuleFor(c => c.LastComplementaryCoveragePlan.Percentage)
                .NotNull()
                .InclusiveBetween(0, 100);
            });
            #endregion

            // NotEmpty rejects null and also the default value of Priority's type.
            RuleFor(c => c.Priority)
                .NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "Priority", "Coverage Plan"])
                .WithName("Priority");

            When(c => c.PriceApprovalTemplate != null, () =>
            {
                // Only the name is checked, ignoring case, so "Plan.DOCX" passes while "plan.doc"
                // or a null name fails with error 430.
                RuleFor(c => c.PriceApprovalTemplate!.FileName)
                    .Must(fileName => fileName != null && fileName.EndsWith(".docx", StringComparison.OrdinalIgnoreCase))
                    .WithMessage(localizer["ErrorCode:Masterdata:430"]);
            });
        }
    }
}
