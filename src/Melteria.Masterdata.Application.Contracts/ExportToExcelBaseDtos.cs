namespace Melteria.Masterdata;

public class ExportToExcelBaseDto
{
    public Guid Id { get; set; }
    public string Name { get; set; }
}

public class ExportEnumToExcelBaseDto
{
    public byte Id { get; set; }
    public string Name { get; set; }
}
