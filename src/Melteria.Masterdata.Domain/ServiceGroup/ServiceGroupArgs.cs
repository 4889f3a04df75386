namespace Melteria.Masterdata.Args.ServiceGroup;

public class CreateServiceGroupArgs : UpdateServiceGroupArgs
{
    public Guid Id { get; set; }
}

public class UpdateServiceGroupArgs : CodeNameArgs;

public class ServiceGroupCreateFilteredQueryArgs : CodeNameFilterArgs;
