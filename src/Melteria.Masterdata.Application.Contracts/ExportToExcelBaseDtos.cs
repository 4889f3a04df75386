/*
 * Export row bases: Guid-keyed and byte-keyed pairs of Id and Name.
 */
namespace Melteria.Masterdata;

public class ExportToExcelBaseDto
{
    public string Name { get; set; }
    public Guid Id { get; set; }
}

public class ExportEnumToExcelBaseDto
{
    public byte Id { get; set; }
    public string Name { get; set; }
}
