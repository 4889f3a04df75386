/*
 * Events raised when a local user is created or updated, carrying the tenant, the user id and who
 * made the change.
 */
namespace Melteria.Masterdata.LocalEventArgs;

public record LocalUserCreated
{
    public Guid? TenantId { get; init; }
    public Guid LocalUserId { get; init; }
    public Guid? CreatorId { get; init; }
}

public record LocalUserUpdated
{
    public Guid? TenantId { get; init; }
    public Guid LocalUserId { get; init; }
    public Guid? LastModifierId { get; init; }
}
