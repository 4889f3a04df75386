/*
 * In-process coverage plan messages; the bulk delete message carries a list of plan ids instead of
 * one id.
 */
namespace Melteria.Masterdata.LocalEventArgs.CoveragePlan;

public record CoveragePlanDeletedEto(Guid? TenantId, Guid CoveragePlanId);

public record CoveragePlanManyDeletedEto(Guid? TenantId, List<Guid> CoveragePlanIds);

public record CoveragePlanUpdatedEto(Guid? TenantId, Guid CoveragePlanId);
