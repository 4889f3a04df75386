namespace Melteria.Masterdata.Args;

public class CodeNameArgs
{
    public string Code { get; set; }
    public string Name { get; set; }
    public string SecondaryLanguageName { get; set; }
    public string Description { get; set; }
    public bool IsActive { get; set; }
}

public class CodeNameFilterArgs
{
    public string Code { get; set; }
    public string Name { get; set; }
    public string SecondaryLanguageName { get; set; }
    public string Description { get; set; }
    public bool? IsActive { get; set; }
}
