/*
 * Rejects a modality create or update request when any of its six required fields is empty, each
 * failure reusing one localized message filled with the field and entity names.
 */
using FluentValidation;
using Microsoft.Extensions.Localization;
using Melteria.Masterdata.Localization;

namespace Melteria.Masterdata.Modality;

public class CreateUpdateModalityDtoValidator : AbstractValidator<CreateUpdateModalityDto>
{
    public CreateUpdateModalityDtoValidator(IStringLocalizer<MasterdataResource> localizer)
    {
        // NotEmpty fails on null, empty or whitespace text and on a type's default value; WithName
        // fixes the name reported with the error.
        RuleFor(c => c.Code).NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "Code", "Modality"]).WithName("Code");
        RuleFor(c => c.Name).NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "Name", "Modality"]).WithName("Name");
        RuleFor(c => c.CommonName).NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "CommonName", "Modality"]).WithName("CommonName");
        RuleFor(c => c.GroupId).NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "GroupId", "Modality"]).WithName("GroupId");
        RuleFor(c => c.RoomNumber).NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "RoomNumber", "Modality"]).WithName("RoomNumber");
        RuleFor(c => c.BranchId).NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "BranchId", "Modality"]).WithName("BranchId");
    }
}
