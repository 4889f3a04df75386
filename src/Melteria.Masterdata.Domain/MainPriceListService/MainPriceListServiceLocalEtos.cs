/*
 * Local events that MainPriceListServiceManager raises for each kind of price-list service change,
 * each tagged with the current tenant. The positional records describe the change itself.
 * MainPriceListServiceActionDoneEto is an action record whose init-only properties let the manager
 * start from a common base and fill, through with expressions, only the fields an action uses.
 */
using Melteria.Masterdata.Enums;

namespace Melteria.Masterdata.LocalEventArgs.MainPriceListService;

public record MainPriceListServiceAddedLocalEto(Guid? TenantId, Guid MainPriceListId, Guid ServiceId, decimal ServicePrice);

public record MainPriceListServiceUpdatedLocalEto(Guid? TenantId, Guid MainPriceListId, Guid ServiceId, decimal ServicePrice, decimal Deposit);

public record MainPriceListServiceRemovedLocalEto(Guid? TenantId, Guid MainPriceListId, Guid ServiceId);

public record MainPriceListRaiseAppliedLocalEto(Guid? TenantId, Guid MainPriceListId, decimal RaisePercentage);

public record MainPriceListDiscountAppliedLocalEto(Guid? TenantId, Guid MainPriceListId, decimal DiscountPercentage);

public record MainPriceListServicesUploadedLocalEto(Guid? TenantId, Guid MainPriceListId);

public record MainPriceListServiceActionDoneEto
{
    public Guid? TenantId { get; init; }
    public Guid MainPriceListId { get; init; }
    public MainPriceListLogActionEnum Action { get; init; }
    public decimal? RaisePercentage { get; init; }
    public decimal? DiscountPersentage { get; init; }
    public Guid? CreatorId { get; init; }
    public string CreatorName { get; init; }
    public Guid? ServiceId { get; init; }
    public string ServiceCode { get; init; }
    public string ServiceName { get; init; }
    /// <summary>
    /// Old values are filled for updates and deletes and new values for adds and updates; other
    /// actions leave them null.
    /// </summary>
    public decimal? ServiceOldPrice { get; init; }
    public decimal? ServiceUpdatedPrice { get; init; }
    public decimal? ServiceOldDeposit { get; init; }
    public decimal? ServiceUpdatedDeposit { get; init; }
}
