/*
 * Byte-backed actions recorded against main price list changes, numbered 1 through 6; zero has no
 * named member.
 */
namespace Melteria.Masterdata.Enums;

public enum MainPriceListLogActionEnum : byte
{
    AddMainPriceListService = 1,
    UpdateMainPriceListService = 2,
    DeleteMainPriceListService = 3,
    RaiseMainPriceList = 4,
    DiscountMainPriceList = 5,
    UploadMainPriceListServices = 6
}
