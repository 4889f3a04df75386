namespace Melteria.Masterdata.Args.ServiceType;

public class CreateServiceTypeArgs : UpdateServiceTypeArgs
{
    public Guid Id { get; set; }
}

public class UpdateServiceTypeArgs : CodeNameArgs;

public class ServiceTypeCreateFilteredQueryArgs : CodeNameFilterArgs;
