/*
 * Event carrying a currency's new code and name, with its tenant.
 */
namespace Melteria.Masterdata.LocalEventArgs;

public record CurrencyUpdatedLocalEto(Guid CurrencyId, string CurrencyCode, string CurrencyName, Guid? TenantId);
