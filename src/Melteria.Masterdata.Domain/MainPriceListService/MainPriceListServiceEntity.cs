/*
 * A price-list service entry holds the price, reference price and deposit for one service in one
 * main price list, together with copies of both kept as immutable records. Create builds the
 * price-list copy directly and the service copy through SetService. After that, the copies change
 * only by being replaced through SetService or SetMainPriceList, and the prices change through
 * their own setters.
 */
using Melteria.Masterdata.Args.MainPriceListService;
using Melteria.Masterdata.Enums;
using Volo.Abp.Domain.Entities;

namespace Melteria.Masterdata.MainPriceListService;

public class MainPriceListServiceEntity : AggregateRoot<Guid>
{
    public MainPriceListValueObject MainPriceList { get; private set; }
    public MainPriceListServiceValueObject Service { get; private set; }
    public decimal ServicePrice { get; private set; }
    public decimal ServiceReferencePrice { get; private set; }
    public decimal Deposit { get; private set; }

    private MainPriceListServiceEntity()
    {
    }

    public static MainPriceListServiceEntity Create(CreateMainPriceListServiceArgs args)
    {
        var priceList = args.MainPriceList;
        var entity = new MainPriceListServiceEntity
        {
            Id = args.Id,
            MainPriceList = new(priceList.Id, priceList.Code, priceList.Name, priceList.ActiveStatus),
            ServicePrice = args.ServicePrice,
            ServiceReferencePrice = args.ServiceReferencePrice,
            Deposit = args.Deposit,
        };
        entity.SetService(args.Service);
        return entity;
    }

    /// <summary>
    /// Builds a new record every time, so the previous service snapshot is replaced whole rather
    /// than edited.
    /// </summary>
    public void SetService(CreateServiceValueObjectArgs service)
        => Service = new(service.Id, service.Code, service.HISCode, service.Name, service.SecondaryLanguageName, service.ServiceType,
            service.Taxable, service.Discountable, service.PreAuthorization, service.Refundable, service.ServiceGroupId,
            service.ServiceGroupName, service.RequiredPerformaingPhyscian, service.DefaultReportingTime, service.RequireLTRT);

    /// <summary>
    /// Assigns the value unchanged; no range or rounding check happens here.
    /// </summary>
    public void UpdatePrice(decimal servicePrice) => ServicePrice = servicePrice;

    public void SetReferencePrice(decimal serviceReferencePrice) => ServiceReferencePrice = serviceReferencePrice;

    public void SetDeposit(decimal deposit) => Deposit = deposit;

    /// <summary>
    /// The with expression keeps the stored Id and swaps only the code, name and active flag, so
    /// the entry stays tied to the same price list.
    /// </summary>
    public void SetMainPriceList(string code, string name, bool activeStatus)
        => MainPriceList = MainPriceList with { Code = code, Name = name, ActiveStatus = activeStatus };
}

public record MainPriceListValueObject(Guid Id, string Code, string Name, bool ActiveStatus);

public record MainPriceListServiceValueObject(Guid Id, string Code, string HISCode, string Name, string SecondaryLanguageName,
    ServiceTypeEnum ServiceType, bool Taxable, bool Discountable, bool PreAuthorization, bool Refundable, Guid ServiceGroupId,
    string ServiceGroupName, bool RequiredPerformaingPhyscian, decimal DefaultReportingTime, bool RequireLTRT);
