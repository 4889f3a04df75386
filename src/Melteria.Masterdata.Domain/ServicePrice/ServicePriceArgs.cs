/*
 * Create, update and filter arguments for service prices; Create adds only the Id to the update
 * fields.
 */
namespace Melteria.Masterdata.Args.ServicePrice;

public class CreateServicePriceArgs : UpdateServicePriceArgs
{
    public Guid Id { get; set; }
}

public class UpdateServicePriceArgs
{
    public bool IsActive { get; set; }
    public Guid CrossTenantId { get; set; }
    public decimal Price { get; set; }
    public string Type { get; set; }
}

/// <summary>
/// Null or blank members add no filter.
/// </summary>
public class ServicePriceCreateFilteredQueryArgs
{
    public bool? IsActive { get; set; }
    public Guid? CrossTenantId { get; set; }
    public decimal? Price { get; set; }
    public string Type { get; set; }
}
