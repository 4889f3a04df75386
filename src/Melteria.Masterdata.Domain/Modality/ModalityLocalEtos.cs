/*
 * Local events that ModalityManager publishes after a modality is updated or deleted.
 */
namespace Melteria.Masterdata.LocalEventArgs;

public record ModalityUpdatedLocalEto(Guid? TenantId, Guid ModalityId);

public record ModalityDeletedLocalEto(Guid? TenantId, Guid ModalityId);
