/*
 * Validates a branch create or update request with FluentValidation. It requires a code, name,
 * PACS AE title, latitude and longitude. NotEmpty rejects null, blank strings and the property
 * type's default value. Every failure uses one localized error key, filled with the field name and
 * "Branch", and WithName sets the property name reported in the result.
 */
using FluentValidation;
using Melteria.Masterdata.Localization;
using Microsoft.Extensions.Localization;

namespace Melteria.Masterdata.Branch
{
    public sealed class CreateUpdateBranchDtoValidator : AbstractValidator<CreateUpdateBranchDto>
    {
        public CreateUpdateBranchDtoValidator(IStringLocalizer<MasterdataResource> localizer)
        {
            RuleFor(c => c.Code).NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "Code", "Branch"]).WithName("Code");
            RuleFor(c => c.Name).NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "Name", "Branch"]).WithName("Name");
            RuleFor(c => c.PacsRouterAEtitle).NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "PacsRouterAEtitle", "Branch"]).WithName("PacsRouterAEtitle");
            RuleFor(c => c.Latitude).NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "Latitude", "Branch"]).WithName("Latitude");
            RuleFor(c => c.Longitude).NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "Longitude", "Branch"]).WithName("Longitude");
        }
    }
}
