/*
 * Message naming a changed provider by id within an optional tenant.
 */
namespace Melteria.Masterdata.Provider;

public class ProviderChangedDistributedEto
{
    public Guid? TenantId { get; set; }
    public Guid ProviderId { get; set; }
}
