/*
 * In-process message carrying a city's id, its new name and the optional tenant.
 */
namespace Melteria.Masterdata.LocalEventArgs;

public record CityUpdatedLocalEto(Guid CityId, string CityName, Guid? TenantId);
