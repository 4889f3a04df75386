/*
 * Checks a region create/update request before it is processed: it fails when RegionName is empty.
 */
using FluentValidation;
using Melteria.Masterdata.Localization;
using Microsoft.Extensions.Localization;

namespace Melteria.Masterdata.Region;
public sealed class CreateUpdateRegionDtoValidator : AbstractValidator<CreateUpdateRegionDto>
{
    public CreateUpdateRegionDtoValidator(IStringLocalizer<MasterdataResource> localizer)
    {
        // The message comes from the localizer, filled with the field and entity names.
        RuleFor(r => r.RegionName).NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "RegionName", "Region"]).WithName("RegionName");
    }
}
