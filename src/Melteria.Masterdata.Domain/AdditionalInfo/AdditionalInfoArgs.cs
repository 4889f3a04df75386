/*
 * Inputs for additional info: a record pairing a type id with a value, and a settable class
 * holding every field that AdditionalInfoEntity.Create copies into a new entity, including the Id.
 */
using Melteria.Masterdata.Enums;

namespace Melteria.Masterdata.Args.AdditionalInfo;

public record AdditionalInfoArgs(Guid AdditionalInfoTypeId, string AdditionalInfoValue);

public class CreateAdditionalInfoArgs
{
    public Guid Id { get; set; }
    public string AdditionalInfoValue { get; set; }
    public string EntityType { get; set; }
    public Guid EntityTypeId { get; set; }
    public Guid AdditionalInfoTypeId { get; set; }
    public string AdditionalInfoTypeName { get; set; }
    public string ValidationRegex { get; set; }
    public ObligatorinessEnum Obligatoriness { get; set; }
}
