/*
 * In-process branch messages; only the update message carries code, name and the active flag.
 */
namespace Melteria.Masterdata.LocalEventArgs;

public record BranchCreatedLocalEto(Guid? TenantId, Guid BranchId);

public record BranchUpdatedLocalEto(Guid? TenantId, Guid BranchId, string BranchCode, string BranchName, bool Active);

public record BranchDeletedLocalEto(Guid? TenantId, Guid BranchId);
