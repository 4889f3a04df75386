/*
 * Input shapes for the main price list and its history log. Only the create args carry
 * ActiveStatus, because the entity's Update leaves that flag alone and it changes through separate
 * activate and deactivate calls. The log args hold the nullable before-and-after values that a
 * single action may record.
 */
using Melteria.Masterdata.Enums;

namespace Melteria.Masterdata.Args.MainPriceList;

public class CreateMainPriceListArgs : UpdateMainPriceListArgs
{
    public Guid Id { get; set; }
    /// <summary>
    /// Only Create copies this into the entity; later edits use UpdateMainPriceListArgs, which has
    /// no such field.
    /// </summary>
    public bool ActiveStatus { get; set; }
}

public class UpdateMainPriceListArgs
{
    public string Code { get; set; }
    public string Name { get; set; }
    public string SecondaryLanguageName { get; set; }
    public string Note { get; set; }
}

public class CreateMainPriceListLogArgs
{
    public DateTime CreationTime { get; set; }
    public Guid? CreatorId { get; set; }
    public string CreatorName { get; set; }
    public Guid MainPriceListId { get; set; }
    public string MainPriceListCode { get; set; }
    public string MainPriceListName { get; set; }
    public MainPriceListLogActionEnum Action { get; set; }
    public Guid? ServiceId { get; set; }
    public string ServiceCode { get; set; }
    public string ServiceName { get; set; }
    public decimal? ServiceOldPrice { get; set; }
    public decimal? ServiceUpdatedPrice { get; set; }
    public decimal? ServiceOldDeposit { get; set; }
    public decimal? ServiceUpdatedDeposit { get; set; }
    public decimal? RaisePercentage { get; set; }
    public decimal? DiscountPersentage { get; set; }
    public string ActionDescription { get; set; }
}
