/*
 * Validation rules for provider-creation requests: name and code must be non-empty, both
 * percentages must lie in 0–100, every limit must be non-negative, and the contract must expire
 * after it starts. Only the date rule sets a localized message, looked up by resource key with the
 * two property names as format arguments.
 */
using FluentValidation;
using Melteria.Masterdata.Localization;
using Microsoft.Extensions.Localization;

namespace Melteria.Masterdata.Provider;

public class CreateProviderValidator : AbstractValidator<CreateProviderDto>
{
    public CreateProviderValidator(IStringLocalizer<MasterdataResource> localizer)
    {
        RuleFor(x => x.Name).NotEmpty();
        RuleFor(x => x.Code).NotEmpty();
        // InclusiveBetween accepts both ends, so 0 and 100 pass while 100.5 fails.
        RuleFor(x => x.VisitMinimumPaidPercentage).InclusiveBetween(0, 100);
        // GreaterThan is strict, so an expiry date equal to the start date is rejected.
        RuleFor(x => x.ContractExpireDate).GreaterThan(x => x.ContractStartDate)
             .WithMessage(localizer["ErrorCode:Masterdata:414", "ContractExpireDate", "ContractStartDate"]);
        RuleFor(x => x.MaximumCoverageLimitPatientPerMonth).GreaterThanOrEqualTo(0);
        RuleFor(x => x.MaximumCoverageLimitPatientPerYear).GreaterThanOrEqualTo(0);
        RuleFor(x => x.MaximumCoverageLimitPerRequest).GreaterThanOrEqualTo(0);
        RuleFor(x => x.MaximumRequestLimitPerPatient).GreaterThanOrEqualTo(0);
        RuleFor(x => x.MaximumAnnualLimit).GreaterThanOrEqualTo(0);
        RuleFor(x => x.DeductionTaxPercentage).InclusiveBetween(0, 100);


    }
}
