/*
 * Event payload naming the tenant and room after a room update.
 */
namespace Melteria.Masterdata.LocalEventArgs;

public record RoomUpdatedLocalEto(Guid? TenantId, Guid RoomId);
