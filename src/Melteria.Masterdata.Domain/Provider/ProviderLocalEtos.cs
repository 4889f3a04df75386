/*
 * Payloads for in-process events about providers: ProviderManager publishes the update and delete
 * records, and the document payload carries a provider's suspension flags and document list.
 */
namespace Melteria.Masterdata.LocalEventArgs;

/// <summary>
/// TenantId is nullable here and is copied from the provider.
/// </summary>
public record ProviderUpdatedLocalEto(Guid? TenantId, Guid ProviderId, string ProviderCode, string ProviderName);

public record ProviderDeletedLocalEto(Guid? TenantId, Guid ProviderId);

public class ProviderRequiredDocumentUpdatedLocalEto
{
    public Guid TenantId { get; set; }
    public Guid ProviderId { get; set; }
    public bool SuspendJobOrder { get; set; }
    public bool SuspendDeliveryProcess { get; set; }
    public bool SuspendReportingProcess { get; set; }
    public List<ProviderDocumentLocalEto> Documents { get; set; }
}

public class ProviderDocumentLocalEto
{
    public string Text { get; set; }
    public string Description { get; set; }
    public bool Required { get; set; }
    public string Document { get; set; }
}
