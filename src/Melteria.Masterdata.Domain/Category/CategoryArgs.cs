namespace Melteria.Masterdata.Args.Category;

public class CreateCategoryArgs : UpdateCategoryArgs
{
    public Guid Id { get; set; }
}

public class UpdateCategoryArgs
{
    public string Code { get; set; }
    public string Name { get; set; }
    public string SecondaryLanguageName { get; set; }
    public string Description { get; set; }
    public bool IsActive { get; set; }
}

public class CategoryCreateFilteredQueryArgs
{
    public string Code { get; set; }
    public string Name { get; set; }
    public string SecondaryLanguageName { get; set; }
    public string Description { get; set; }
    public bool? IsActive { get; set; }
}
