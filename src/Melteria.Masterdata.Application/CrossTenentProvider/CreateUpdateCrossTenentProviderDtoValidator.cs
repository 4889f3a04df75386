/*
 * Validates the create/update input for a cross-tenant provider with FluentValidation.
 * CrossTenantId, NameArabic and NameEnglish must each be non-empty. Each failure carries a
 * localized message from the masterdata resource under one shared error code, filled with the
 * field name and the entity label.
 */
using FluentValidation;

using Melteria.Masterdata.Localization;

using Microsoft.Extensions.Localization;

namespace Melteria.Masterdata.CrossTenentProvider;
public sealed class CreateUpdateCrossTenentProviderDtoValidator : AbstractValidator<CreateUpdateCrossTenentProviderDto>
{
    public CreateUpdateCrossTenentProviderDtoValidator(IStringLocalizer<MasterdataResource> localizer)
    {
        RuleFor(c => c.CrossTenantId)
            .NotEmpty()
            .WithName("CrossTenantId")
                .WithMessage(localizer["ErrorCode:Masterdata:412", "CrossTenantId", "Cross Tenent Provider"]);

        RuleFor(c => c.NameArabic)
            .NotEmpty()
            .WithName("NameArabic")
                .WithMessage(localizer["ErrorCode:Masterdata:412", "NameArabic", "Cross Tenent Provider"]);

        RuleFor(c => c.NameEnglish)
            .NotEmpty()
            .WithName("NameEnglish")
                .WithMessage(localizer["ErrorCode:Masterdata:412", "NameEnglish", "Cross Tenent Provider"]);
    }
}
