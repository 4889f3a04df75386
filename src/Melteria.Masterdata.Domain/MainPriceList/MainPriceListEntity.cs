/*
 * Main price list aggregate and its embedded history entries. The private constructor leaves
 * Create as the only way to build one outside the class. Create sets the Id and the initial active
 * flag, then reuses Update for the editable text fields. Active status changes only through
 * SetActiveStatus, and log entries are appended to MainPriceListLogs from outside.
 */
using Melteria.Masterdata.Args.MainPriceList;
using Melteria.Masterdata.Enums;
using Volo.Abp.Domain.Entities;

namespace Melteria.Masterdata.MainPriceList;

public class MainPriceListEntity : AggregateRoot<Guid>, IUpdatable<UpdateMainPriceListArgs>
{
    public string Code { get; private set; }
    public string Name { get; private set; }
    public string SecondaryLanguageName { get; private set; }
    public string Note { get; private set; }
    public bool ActiveStatus { get; private set; }
    /// <summary>
    /// Starts empty, so appending never meets a null list; each entry is a snapshot built by
    /// MainPriceListLogValueObject.Create.
    /// </summary>
    public List<MainPriceListLogValueObject> MainPriceListLogs { get; private set; } = [];

    private MainPriceListEntity()
    {
    }

    public static MainPriceListEntity Create(CreateMainPriceListArgs args)
    {
        var entity = new MainPriceListEntity { Id = args.Id, ActiveStatus = args.ActiveStatus };
        entity.Update(args);
        return entity;
    }

    /// <summary>
    /// Overwrites all four text fields, nulls included, and leaves ActiveStatus and the log list
    /// untouched.
    /// </summary>
    public void Update(UpdateMainPriceListArgs args)
    {
        Code = args.Code;
        Name = args.Name;
        SecondaryLanguageName = args.SecondaryLanguageName;
        Note = args.Note;
    }

    public void SetActiveStatus(bool activeStatus) => ActiveStatus = activeStatus;
}

/// <summary>
/// One history record: the action, the list, and optionally the service it touched, old and new
/// price and deposit, the raise or discount percentage, and who acted and when. The setters are
/// private, so the values are fixed once Create copies them from the args.
/// </summary>
public class MainPriceListLogValueObject
{
    public Guid MainPriceListId { get; private set; }
    public string MainPriceListCode { get; private set; }
    public string MainPriceListName { get; private set; }
    public MainPriceListLogActionEnum Action { get; private set; }
    public Guid? ServiceId { get; private set; }
    public string ServiceCode { get; private set; }
    public string ServiceName { get; private set; }
    public decimal? ServiceOldPrice { get; private set; }
    public decimal? ServiceUpdatedPrice { get; private set; }
    public decimal? ServiceOldDeposit { get; private set; }
    public decimal? ServiceUpdatedDeposit { get; private set; }
    public decimal? DiscountPersentage { get; private set; }
    public decimal? RaisePercentage { get; private set; }
    public Guid? CreatorId { get; private set; }
    public string CreatorName { get; private set; }
    public string ActionDescription { get; private set; }
    public DateTime CreationTime { get; private set; }

    public static MainPriceListLogValueObject Create(CreateMainPriceListLogArgs args) => new()
    {
        MainPriceListId = args.MainPriceListId,
        MainPriceListCode = args.MainPriceListCode,
        MainPriceListName = args.MainPriceListName,
        Action = args.Action,
        ServiceId = args.ServiceId,
        ServiceCode = args.ServiceCode,
        ServiceName = args.ServiceName,
        ServiceOldPrice = args.ServiceOldPrice,
        ServiceUpdatedPrice = args.ServiceUpdatedPrice,
        ServiceOldDeposit = args.ServiceOldDeposit,
        ServiceUpdatedDeposit = args.ServiceUpdatedDeposit,
        DiscountPersentage = args.DiscountPersentage,
        RaisePercentage = args.RaisePercentage,
        CreatorId = args.CreatorId,
        CreatorName = args.CreatorName,
        ActionDescription = args.ActionDescription,
        CreationTime = args.CreationTime,
    };
}
