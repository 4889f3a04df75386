/*
 * Event payload carrying a renamed title's id, new name and tenant.
 */
namespace Melteria.Masterdata.Title;

public record TitleUpdatedLocalEto(Guid TitleId, string TitleName, Guid? TenantId);
