/*
 * Requires Code and Name on identity type create/update input. Both rules share one localized
 * message key, filled with the field name and "IdentityType", and WithName sets the property name
 * shown in validation results.
 */
using FluentValidation;
using Microsoft.Extensions.Localization;
using Melteria.Masterdata.Localization;
using Volo.Abp.DependencyInjection;
using Volo.Abp.FluentValidation;

namespace Melteria.Masterdata.IdentityType
{
    public sealed class CreateUpdateIdentityTypeDtoValidator : AbstractValidator<CreateUpdateIdentityTypeDto>
    {
        public CreateUpdateIdentityTypeDtoValidator(IStringLocalizer<MasterdataResource> localizer)
        {
            // NotEmpty rejects null, empty and whitespace-only strings.
            RuleFor(c => c.Code).NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "Code", "IdentityType"]).WithName("Code");
            RuleFor(c => c.Name).NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "Name", "IdentityType"]).WithName("Name");
        }
    }
}
