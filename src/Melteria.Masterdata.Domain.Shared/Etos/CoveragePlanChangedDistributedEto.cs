/*
 * Message naming a changed coverage plan by id within an optional tenant.
 */
namespace Melteria.Masterdata.CoveragePlan;

public class CoveragePlanChangedDistributedEto
{
    public Guid? TenantId { get; set; }
    public Guid CoveragePlanId { get; set; }
}
