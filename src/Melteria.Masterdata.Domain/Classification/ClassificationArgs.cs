namespace Melteria.Masterdata.Args.Classification;

public class CreateClassificationArgs : UpdateClassificationArgs
{
    public Guid Id { get; set; }
}

public class UpdateClassificationArgs : CodeNameArgs;

public class ClassificationCreateFilteredQueryArgs : CodeNameFilterArgs;
