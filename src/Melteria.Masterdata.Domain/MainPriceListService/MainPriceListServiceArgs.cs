/*
 * Inputs for price-list service entries. The create args nest snapshots of the owning price list
 * and of the service, which the entity turns into embedded records. UpdateServiceValueObjectArgs
 * adds nothing, so it can be passed wherever service snapshot args are expected. The filter args
 * always need MainPriceListId, and every other field is optional.
 */
using Melteria.Masterdata.Enums;

namespace Melteria.Masterdata.Args.MainPriceListService;

public class CreateMainPriceListValueObjectArgs
{
    public Guid Id { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
    public bool ActiveStatus { get; set; }
}

public class CreateServiceValueObjectArgs
{
    public Guid Id { get; set; }
    public string Code { get; set; }
    public string HISCode { get; set; }
    public string Name { get; set; }
    public string SecondaryLanguageName { get; set; }
    public ServiceTypeEnum ServiceType { get; set; }
    public bool Taxable { get; set; }
    public bool Discountable { get; set; }
    public bool PreAuthorization { get; set; }
    public bool Refundable { get; set; }
    public Guid ServiceGroupId { get; set; }
    public string ServiceGroupName { get; set; }
    public bool RequiredPerformaingPhyscian { get; set; }
    public decimal DefaultReportingTime { get; set; }
    public bool RequireLTRT { get; set; }
}

/// <summary>
/// Inheriting lets SetService accept it, and the bulk service refresh relies on that.
/// </summary>
public class UpdateServiceValueObjectArgs : CreateServiceValueObjectArgs;

public class CreateMainPriceListServiceArgs
{
    public Guid Id { get; set; }
    public decimal ServicePrice { get; set; }
    public decimal ServiceReferencePrice { get; set; }
    public decimal Deposit { get; set; }
    public CreateMainPriceListValueObjectArgs MainPriceList { get; set; }
    public CreateServiceValueObjectArgs Service { get; set; }
}

public class MainPriceListServiceCreateFilteredQueryArgs
{
    public Guid MainPriceListId { get; set; }
    public Guid? ServiceId { get; set; }
    public string Code { get; set; }
    public string HISCode { get; set; }
    public string Name { get; set; }
    public ServiceTypeEnum? ServiceType { get; set; }
    /// <summary>
    /// Both price bounds are inclusive; e.g. PriceFrom 100 and PriceTo 200 keep prices of 100, 150
    /// and 200.
    /// </summary>
    public decimal? PriceFrom { get; set; }
    public decimal? PriceTo { get; set; }
    public bool? Taxable { get; set; }
    public bool? Discountable { get; set; }
    public bool? PreAuthorization { get; set; }
    public bool? Refundable { get; set; }
}
