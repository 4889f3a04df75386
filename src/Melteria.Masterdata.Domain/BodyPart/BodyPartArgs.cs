namespace Melteria.Masterdata.Args.BodyPart;

public class CreateBodyPartArgs : UpdateBodyPartArgs
{
    public Guid Id { get; set; }
}

public class UpdateBodyPartArgs : CodeNameArgs;

public class BodyPartCreateFilteredQueryArgs : CodeNameFilterArgs;
