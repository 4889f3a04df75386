/*
 * Converts price list entities and their log value objects into DTOs by passing fields
 * positionally, so the argument order must follow each DTO constructor.
 */
using System.Linq;

namespace Melteria.Masterdata.MainPriceList;
public static class MainPriceListMapper
{
    /// <summary>
    /// Maps every entry in MainPriceListLogs through ToMainPriceListLogDto; a null collection would
    /// make Select throw ArgumentNullException.
    /// </summary>
    public static MainPriceListDto ToMainPriceListDto(this MainPriceListEntity source)
    {
        return new MainPriceListDto(
            source.Id,
            source.Code,
            source.Name,
            source.SecondaryLanguageName,
            source.Note,
            source.ActiveStatus,
            source.MainPriceListLogs.Select(x => x.ToMainPriceListLogDto()).ToList()
        );
    }

    /// <summary>
    /// Copies each field one to one with no conversion, including the creator and the old and
    /// updated price and deposit values.
    /// </summary>
    public static MainPriceListLogDto ToMainPriceListLogDto(this MainPriceListLogValueObject source)
    {
        return new MainPriceListLogDto(
            source.MainPriceListId,
            source.MainPriceListCode,
            source.MainPriceListName,
            source.Action,
            source.ServiceId,
            source.ServiceCode,
            source.ServiceName,
            source.ServiceOldPrice,
            source.ServiceUpdatedPrice,
            source.ServiceOldDeposit,
            source.ServiceUpdatedDeposit,
            source.DiscountPersentage,
            source.RaisePercentage,
            source.CreatorId,
            source.CreatorName,
            source.ActionDescription,
            source.CreationTime
            );
    }
}
