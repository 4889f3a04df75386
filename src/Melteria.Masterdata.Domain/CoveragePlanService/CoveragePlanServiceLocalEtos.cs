/*
 * Event payloads published on the local bus. One lists the rows whose service group changed; the
 * other records one action on a plan or on one of its services, with comma-joined field names and
 * old and new values for updates. The service fields stay null for plan-wide actions.
 */
using Melteria.Masterdata.Enums;

namespace Melteria.Masterdata.LocalEventArgs.CoveragePlanService;

public record CoveragePlanServiceGroupUpdatedEto(Guid? TenantId, List<Guid> CoveragePlanServiceIds);

public record CoveragePlanServiceActionDoneEto
{
    public Guid? TenantId { get; init; }
    public Guid CoveragePlanId { get; init; }
    public Guid? CreatorId { get; init; }
    public string CreatorName { get; init; }
    public CoveragePlanLogActionEnum Action { get; init; }
    public string ChangedValue { get; init; }
    public string OldValue { get; init; }
    public string UpdatedValue { get; init; }
    public Guid? ServiceId { get; init; }
    public string ServiceCode { get; init; }
    public string ServiceHISCode { get; init; }
    public string ServiceName { get; init; }
}
