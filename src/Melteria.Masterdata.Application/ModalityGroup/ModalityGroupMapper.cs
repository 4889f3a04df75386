/*
 * An extension method copying an entity's Id and Name into a new group DTO.
 */
namespace Melteria.Masterdata.ModalityGroup;

public static class ModalityGroupMapper
{
    public static ModalityGroupDto ToModalityGroupDto(this ModalityGroupEntity source)
    {
        return new ModalityGroupDto(source.Id, source.Name);
    }
}
