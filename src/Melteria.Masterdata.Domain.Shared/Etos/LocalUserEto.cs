/*
 * User snapshot message implementing ABP's IEntityEto<Guid>, keyed by Id and carrying tenant,
 * contact data, roles, auditing ids and an entity version.
 */
using Volo.Abp.Domain.Entities.Events.Distributed;

namespace Melteria.Masterdata.LocalEventArgs;

public class LocalUserEto : IEntityEto<Guid>
{
    public Guid Id { get; set; }
    public Guid? TenantId { get; set; }
    public string UserName { get; set; }
    public string Name { get; set; }
    public string Surname { get; set; }
    public string Email { get; set; }
    public string PhoneNumber { get; set; }
    public bool IsActive { get; set; }
    /// <summary>
    /// Starts as an empty list, so readers see no roles rather than null unless a caller assigns
    /// null.
    /// </summary>
    public List<string> Roles { get; set; } = [];
    public string ExtensionNumber { get; set; }
    public Guid? CreatorId { get; set; }
    public Guid? LastModifierId { get; set; }
    public int EntityVersion { get; set; }
}
