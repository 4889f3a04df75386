/*
 * Validates room create and update input with FluentValidation. Five fields must be non-empty, and
 * each reports the same localized "ErrorCode:Masterdata:412" entry formatted with the field name
 * and "Room". The secondary-language name is pattern-checked only when one is supplied.
 */
using FluentValidation;
using Melteria.Masterdata.Localization;
using Microsoft.Extensions.Localization;

namespace Melteria.Masterdata.Room;

public sealed class CreateUpdateRoomDtoValidator : AbstractValidator<CreateUpdateRoomDto>
{
    public CreateUpdateRoomDtoValidator(IStringLocalizer<MasterdataResource> localizer)
    {
        RuleFor(r => r.Code)
            .NotEmpty()
            .WithMessage(localizer["ErrorCode:Masterdata:412", nameof(RoomEntity.Code), "Room"])
            .WithName(nameof(RoomEntity.Code));

        RuleFor(r => r.Name)
            .NotEmpty()
            .WithMessage(localizer["ErrorCode:Masterdata:412", nameof(RoomEntity.Name), "Room"])
            .WithName(nameof(RoomEntity.Name));

        // FluentValidation's NotEmpty also fails a value equal to its type's default, so if these
        // fields are numeric, a zero target or capacity is rejected the same as a missing one.
        RuleFor(r => r.TargetCash)
            .NotEmpty()
            .WithMessage(localizer["ErrorCode:Masterdata:412",
                nameof(RoomEntity.TargetCash), "Room"])
            .WithName(nameof(RoomEntity.TargetCash));

        RuleFor(r => r.TargetContracts)
            .NotEmpty()
            .WithMessage(localizer["ErrorCode:Masterdata:412",
                nameof(RoomEntity.TargetContracts), "Room"])
            .WithName(nameof(RoomEntity.TargetContracts));

        RuleFor(r => r.MaxCapcityPerHour)
            .NotEmpty()
            .WithMessage(localizer["ErrorCode:Masterdata:412",
                nameof(RoomEntity.MaxCapcityPerHour), "Room"])
            .WithName(nameof(RoomEntity.MaxCapcityPerHour));

        // The pattern needs at least two characters, starting and ending with a letter, with only
        // letters, spaces and hyphens between: "Al-Noor" passes, while "A", "Ab " and "Room 2"
        // fail. A null or empty value skips the check.
        RuleFor(c => c.SecondaryLanguageName)
            .Matches(@"^[a-zA-Z][a-zA-Z \-]*[a-zA-Z]$")
            .WithMessage(localizer["SecondaryLanguageNameValidationMessage"])
            .WithName("SecondaryLanguageName")
            .When(c => !string.IsNullOrEmpty(c.SecondaryLanguageName));
    }
}
