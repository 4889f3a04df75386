/*
 * Validates a coverage plan creation request with FluentValidation rules registered in the
 * constructor. Required fields report the localized error code 412, filled with the field name and
 * "Coverage Plan". Each of the three optional linked plans, when present, must have both
 * percentages set and within 0 to 100. An attached price approval template must name a .docx file.
 */
using FluentValidation;
using Microsoft.Extensions.Localization;
using Melteria.Masterdata.Localization;
using System;
using Melteria.Masterdata.Enums;

namespace Melteria.Masterdata.CoveragePlan;

public class CreateCoveragePlanDtoValidator : AbstractValidator<CreateCoveragePlanDto>
{
    public CreateCoveragePlanDtoValidator(IStringLocalizer<MasterdataResource> localizer)
    {
        // NotEmpty rejects null, empty and whitespace-only strings, so a Name of "   " fails.
        RuleFor(c => c.Name).NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "Name", "Coverage Plan"]).WithName("Name");
        RuleFor(c => c.CurrencyId).NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "CurrencyId", "Coverage Plan"]).WithName("CurrencyId");
        RuleFor(c => c.ProviderId).NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "ProviderId", "Coverage Plan"]).WithName("ProviderId");
        RuleFor(c => c.BranchIds).NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "BranchIds", "Coverage Plan"]).WithName("BranchIds");
        // The When guard skips the nested rules when the plan is absent, so they never read a
        // property through a null reference.
        When(c => c.ParentCoveragePlan != null, () =>
        {
            // The bounds are inclusive: 0 and 100 pass, 101 fails.
            RuleFor(c => c.ParentCoveragePlan.CoveragePercentage).NotNull().InclusiveBetween(0, 100);
            RuleFor(c => c.ParentCoveragePlan.Percentage).NotNull().InclusiveBetween(0, 100);
        });
        When(c => c.ComplementaryCoveragePlan != null, () =>
        {
            RuleFor(c => c.ComplementaryCoveragePlan.CoveragePercentage).NotNull().InclusiveBetween(0, 100);
            RuleFor(c => c.ComplementaryCoveragePlan.Percentage).NotNull().InclusiveBetween(0, 100);

        });
        When(c => c.LastComplementaryCoveragePlan != null, () =>
        {
            RuleFor(c => c.LastComplementaryCoveragePlan.CoveragePercentage).NotNull().InclusiveBetween(0, 100);
            RuleFor(c => c.LastComplementaryCoveragePlan.Percentage).NotNull().InclusiveBetween(0, 100);
        });
        // NotEmpty also treats a type's default value as empty, so a numeric Priority of 0 is
        // rejected.
        RuleFor(c => c.Priority).NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "Priority", "Coverage Plan"]).WithName("Priority");
        When(c => c.PriceApprovalTemplate != null, () =>
        {
            // A null file name fails the Must check. The comparison ignores case, so "Plan.DOCX"
            // passes and "plan.doc" fails.
            RuleFor(c => c.PriceApprovalTemplate.FileName)
           .Must(fileName => fileName != null && fileName.EndsWith(".docx", StringComparison.OrdinalIgnoreCase))
           .WithMessage(localizer["ErrorCode:Masterdata:430"]);
        });
    }

}
