/*
 * Local event that the manager publishes after a main price list's code or name is updated.
 */
namespace Melteria.Masterdata.LocalEventArgs.MainPriceList;

public record MainPriceListUpdatedLocalEto(Guid? TenantId, Guid MainPriceListId, string MainPriceListCode, string MainPriceListName);
