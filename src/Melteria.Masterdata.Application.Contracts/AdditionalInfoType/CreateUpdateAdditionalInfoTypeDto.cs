/*
 * Create and update input for an additional-info type, holding only its Name.
 */
namespace Melteria.Masterdata.AdditionalInfoType;

public class CreateUpdateAdditionalInfoTypeDto
{
    public string Name { get; set; }
}
