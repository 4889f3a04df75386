/*
 * Main price list service rows. The read record joins list and service details with flags and
 * reporting time. The filter narrows by codes, type, a price range and nullable flags, and the
 * input sets ids with prices.
 */
using Melteria.Masterdata.Enums;
using Volo.Abp.Application.Dtos;

namespace Melteria.Masterdata.MainPriceListService;

public record MainPriceListServiceDto(Guid Id, Guid MainPriceListId, string MainPriceListCode, string MainPriceListName,
    bool MainPriceListActiveStatus, Guid ServiceId, string ServiceHISCode, string ServiceCode, string ServiceName, decimal ServicePrice,
    decimal ServiceReferencePrice, decimal Deposit, ServiceTypeEnum ServiceType, bool Taxable, bool Discountable, bool PreAuthorization,
    bool Refundable, bool RequiredPerformaingPhyscian, bool RequireLTRT, decimal DefaultReportingTime);

public class MainPriceListServiceGetListDto : PagedAndSortedResultRequestDto
{
    public Guid MainPriceListId { get; set; }
    public Guid? ServiceId { get; set; }
    public string Code { get; set; }
    public string HISCode { get; set; }
    public string Name { get; set; }
    public ServiceTypeEnum? ServiceType { get; set; }
    /// <summary>
    /// PriceFrom and PriceTo are nullable independently, so a request can give either bound alone.
    /// </summary>
    public decimal? PriceFrom { get; set; }
    public decimal? PriceTo { get; set; }
    public bool? Taxable { get; set; }
    public bool? Discountable { get; set; }
    public bool? PreAuthorization { get; set; }
    public bool? Refundable { get; set; }
}

/// <summary>
/// Carries only ids and three amounts; the flags shown in the read record are not part of it.
/// </summary>
public class CreateUpdateMainPriceListServiceDto
{
    public Guid MainPriceListId { get; set; }
    public Guid ServiceId { get; set; }
    public decimal ServicePrice { get; set; }
    public decimal ServiceReferencePrice { get; set; }
    public decimal Deposit { get; set; }
}
