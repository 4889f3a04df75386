/*
 * Input shape for attaching one additional value to any entity, identified by the EntityType
 * string plus EntityTypeId, together with its validation rule.
 */
using Melteria.Masterdata.Enums;

namespace Melteria.Masterdata.Dtos.AdditionalInfo;

public class CreateAdditionalInfoDto
{
    public string AdditionalInfoValue { get; set; }
    public string EntityType { get; set; }
    public Guid EntityTypeId { get; set; }
    public Guid AdditionalInfoTypeId { get; set; }
    public string AdditionalInfoTypeName { get; set; }
    public string ValidationRegex { get; set; }
    public ObligatorinessEnum Obligatoriness { get; set; }
}
