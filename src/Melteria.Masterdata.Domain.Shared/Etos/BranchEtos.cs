/*
 * Message shapes for branch creation, update and deletion. Each carries the optional tenant, the
 * branch id and the acting user as a CurrentUserEto, and create and update also carry the branch's
 * descriptive fields and PACS router address lists.
 */
namespace Melteria.Masterdata.Common;

public record CurrentUserEto(Guid? Id, string UserName);

public class BranchCreatedEto
{
    public Guid? TenantId { get; set; }
    public Guid Id { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
    public string SecondaryLanguageName { get; set; }
    public string Description { get; set; }
    public string Address { get; set; }
    public string IntegrationCode { get; set; }
    public bool IsActive { get; set; }
    public string PacsRouterAEtitle { get; set; }
    public List<string> PacsRouterLocalIP { get; set; }
    public List<string> PacsRouterRealIP { get; set; }
    public CurrentUserEto CurrentUser { get; set; }
}

/// <summary>
/// Adds no members, so an update message has exactly the same shape as a create message.
/// </summary>
public class BranchUpdatedEto : BranchCreatedEto;

public class BranchDeletedEto
{
    public Guid? TenantId { get; set; }
    public Guid Id { get; set; }
    public CurrentUserEto CurrentUser { get; set; }
}
