namespace Melteria.Masterdata.Args.ProviderCategory;

public class CreateProviderCategoryArgs : UpdateProviderCategoryArgs
{
    public Guid Id { get; set; }
}

public class UpdateProviderCategoryArgs : CodeNameArgs;

public class ProviderCategoryCreateFilteredQueryArgs : CodeNameFilterArgs;
