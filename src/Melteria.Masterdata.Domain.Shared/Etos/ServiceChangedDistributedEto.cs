/*
 * Message naming a changed service by id within an optional tenant.
 */
namespace Melteria.Masterdata.Service;

public class ServiceChangedDistributedEto
{
    public Guid? TenantId { get; set; }
    public Guid ServiceId { get; set; }
}
