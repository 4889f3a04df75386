/*
 * Local event payloads raised by ServiceManager after a service update or delete.
 */
namespace Melteria.Masterdata.LocalEventArgs;

public record ServiceUpdatedLocalEto(Guid? TenantId, Guid ServiceId);

public record ServiceDeletedLocalEto(Guid? TenantId, Guid ServiceId);
