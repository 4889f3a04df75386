/*
 * Main price list contracts. The read record embeds its log entries, and each log record captures
 * an action with an optional service, old and new prices and deposits, percentages and a creator.
 */
using Melteria.Masterdata.Enums;
using Volo.Abp.Application.Dtos;

namespace Melteria.Masterdata.MainPriceList;

public record MainPriceListDto(Guid Id, string Code, string Name, string SecondaryLanguageName, string Note, bool ActiveStatus,
    List<MainPriceListLogDto> MainPriceListLogs);

/// <summary>
/// Most fields are nullable, so a log entry can omit the service, price and percentage parts.
/// </summary>
public record MainPriceListLogDto(Guid MainPriceListId, string MainPriceListCode, string MainPriceListName, MainPriceListLogActionEnum Action,
    Guid? ServiceId, string ServiceCode, string ServiceName, decimal? ServiceOldPrice, decimal? ServiceUpdatedPrice, decimal? ServiceOldDeposit,
    decimal? ServiceUpdatedDeposit, decimal? DiscountPersentage, decimal? RaisePercentage, Guid? CreatorId, string CreatorName,
    string ActionDescription, DateTime CreationTime);

public class MainPriceListGetListDto : PagedAndSortedResultRequestDto
{
    public string Code { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// Nullable, so the filter can be left unset.
    /// </summary>
    public bool? ActiveStatus { get; set; }
}

public class MainPriceListLogGetListDto : PagedAndSortedResultRequestDto
{
    public Guid MainPriceListId { get; set; }
}

public class CreateUpdateMainPriceListDto
{
    public string Code { get; set; }
    public string Name { get; set; }
    public string SecondaryLanguageName { get; set; }
    public string Note { get; set; }
    public bool ActiveStatus { get; set; }
}
