/*
 * In-process message carrying a country's id, its new name and the optional tenant.
 */
namespace Melteria.Masterdata.LocalEventArgs;

public record CountryUpdatedLocalEto(Guid CountryId, string CountryName, Guid? TenantId);
