/*
 * Maps service group entities to the read DTO with every lookup field, and to an export row
 * holding only id and name.
 */
namespace Melteria.Masterdata.ServiceGroup;

public static class ServiceGroupMapper
{
    public static ServiceGroupDto ToServiceGroupDto(this ServiceGroupEntity source)
        => new(source.Id, source.Code, source.Name, source.SecondaryLanguageName, source.Description, source.IsActive);

    public static ExportServiceGroupToExcelDto ToExportServiceGroupToExcelDto(this ServiceGroupEntity source)
        => new() { Id = source.Id, Name = source.Name };
}
