/*
 * Typed extra value with its validation regex and obligatoriness, embedded in branch create and
 * update input.
 */
using Melteria.Masterdata.Enums;

namespace Melteria.Masterdata.AdditionalInfo;

public record AdditionalInfoDtoForValueObject(Guid AdditionalInfoTypeId, string AdditionalInfoTypeName, string AdditionalInfoValue,
    string ValidationRegex, ObligatorinessEnum Obligatoriness);
