/*
 * In-process messages for additional info added, updated or deleted on an entity; TenantId here is
 * a non-nullable Guid, and the delete message carries no entity type or values.
 */
namespace Melteria.Masterdata.LocalEventArgs.AdditionalInfo;

public class AdditionalInfoValueObjectAddedLocalEto
{
    public Guid TenantId { get; set; }
    public Guid EntityId { get; set; }
    public string EntityType { get; set; }
    public List<(Guid, string)> AdditionalInfo { get; set; }
}

public class AdditionalInfoValueObjectUpdatedLocalEto
{
    public Guid TenantId { get; set; }
    public Guid EntityId { get; set; }
    public string EntityType { get; set; }
    public List<(Guid, string)> AdditionalInfo { get; set; }
}

public class AdditionalInfoValueObjectDeletedLocalEto
{
    public Guid TenantId { get; set; }
    public Guid EntityId { get; set; }
}
