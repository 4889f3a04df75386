/*
 * Event payload published when a state's name actually changes.
 */
namespace Melteria.Masterdata.LocalEventArgs;

public record StateUpdatedLocalEto(Guid StateId, string StateName, Guid? TenantId);
