/*
 * Models one service priced under one coverage plan. It holds copies of the plan, the service and
 * an optional main price list next to its own prices and flags. Create sets the price list, then
 * the plan and service snapshots, then copies the price fields through Update. The manager changes
 * prices through the single setters and replaces the snapshots whole through SetCoveragePlan and
 * SetService when the source records change.
 */
using Melteria.Masterdata.Args.CoveragePlanService;
using Melteria.Masterdata.Enums;
using Volo.Abp.Domain.Entities;

namespace Melteria.Masterdata.CoveragePlanService;

public class CoveragePlanServiceEntity : AggregateRoot<Guid>, IUpdatable<UpdateCoveragePlanServiceArgs>
{
    public CoveragePlanValueObject CoveragePlan { get; private set; }
    public CoveragePlanServiceValueObject Service { get; private set; }
    public CoveragePlanMainPriceListValueObject MainPriceList { get; private set; }
    public decimal ServicePrice { get; private set; }
    public decimal Deposit { get; private set; }
    public decimal InsuranceCoveragePercentage { get; private set; }
    public decimal InsuranceCoveragePrice { get; private set; }
    public decimal PatientPrice { get; private set; }
    public decimal PatientPercentage { get; private set; }
    public string ProviderServiceCode { get; private set; }
    public bool LockSynchronization { get; private set; }
    public bool Taxable { get; private set; }
    public bool Discountable { get; private set; }
    public bool PreAuthorization { get; private set; }
    public bool Refundable { get; private set; }
    public decimal RefundablePercentage { get; private set; }
    public decimal DefaultReportingTime { get; private set; }

    /// <summary>
    /// Private, so code outside this class builds rows through Create.
    /// </summary>
    private CoveragePlanServiceEntity()
    {
    }

    /// <summary>
    /// Update(args) works here because the create args derive from the update args. A null
    /// MainPriceList leaves the property null. Null plan or service args would throw in the
    /// setters, which dereference them.
    /// </summary>
    public static CoveragePlanServiceEntity Create(CreateCoveragePlanServiceArgs args)
    {
        var priceList = args.MainPriceList;
        var entity = new CoveragePlanServiceEntity
        {
            Id = args.Id,
            MainPriceList = priceList == null ? null
                : new(priceList.Id, priceList.Code, priceList.Name, priceList.CoveragePercentage, priceList.Percentage, priceList.IsIncrease),
        };
        entity.SetCoveragePlan(args.CoveragePlan);
        entity.SetService(args.Service);
        entity.Update(args);
        return entity;
    }

    /// <summary>
    /// Overwrites all fourteen price and flag values with no checks. The plan, service and
    /// price-list snapshots are left untouched.
    /// </summary>
    public void Update(UpdateCoveragePlanServiceArgs args)
    {
        ServicePrice = args.ServicePrice;
        Deposit = args.Deposit;
        InsuranceCoveragePercentage = args.InsuranceCoveragePercentage;
        InsuranceCoveragePrice = args.InsuranceCoveragePrice;
        PatientPrice = args.PatientPrice;
        PatientPercentage = args.PatientPercentage;
        ProviderServiceCode = args.ProviderServiceCode;
        LockSynchronization = args.LockSynchronization;
        Taxable = args.Taxable;
        Discountable = args.Discountable;
        PreAuthorization = args.PreAuthorization;
        Refundable = args.Refundable;
        RefundablePercentage = args.RefundablePercentage;
        DefaultReportingTime = args.DefaultReportingTime;
    }

    /// <summary>
    /// Builds a fresh record on each call. The plan's own LockSynchronization, stored here, is
    /// checked by the manager's synchronized queries together with the row's own flag.
    /// </summary>
    public void SetCoveragePlan(CreateUpdateCoveragePlanValueObjectArgs args)
        => CoveragePlan = new(args.Id, args.Code, args.Name, args.LockSynchronization, args.ForceUseOfProviderServiceCode);

    /// <summary>
    /// ServiceHisCode goes into the record's third slot, HISCode, ahead of Name. Both are strings,
    /// so reordering these arguments would swap them without a compile error.
    /// </summary>
    public void SetService(CreateUpdateCoveragePlanServiceValueObjectArgs args)
        => Service = new(args.ServiceId, args.ServiceCode, args.ServiceHisCode, args.ServiceName, args.SecondaryLanguageName, args.ServiceType,
            args.ServiceGroupId, args.ServiceGroupName, args.RequireLTRT, args.RequiredPerformaingPhyscian);

    public void SetServicePrice(decimal servicePrice) => ServicePrice = servicePrice;

    public void SetDeposit(decimal deposit) => Deposit = deposit;

    public void SetPatientPrice(decimal patientPrice) => PatientPrice = patientPrice;

    public void SetPatientPercentage(decimal patientPercentage) => PatientPercentage = patientPercentage;

    public void SetInsuranceCoveragePrice(decimal insuranceCoveragePrice) => InsuranceCoveragePrice = insuranceCoveragePrice;

    public void SetInsuranceCoveragePercentage(decimal insuranceCoveragePercentage) => InsuranceCoveragePercentage = insuranceCoveragePercentage;

    public void SetproviderServiceCode(string providerServiceCode) => ProviderServiceCode = providerServiceCode;

    /// <summary>
    /// True keeps this row out of the manager's price-list repricing and deletion, and out of the
    /// service-group change event.
    /// </summary>
    public void SetLockSynchronization(bool lockSynchronization) => LockSynchronization = lockSynchronization;
}

/// <summary>
/// Immutable; it changes only by being replaced whole through SetCoveragePlan.
/// </summary>
public record CoveragePlanValueObject(Guid Id, string Code, string Name, bool LockSynchronization, bool ForceUseOfProviderServiceCode);

public record CoveragePlanServiceValueObject(Guid Id, string Code, string HISCode, string Name, string SecondaryLanguageName, ServiceTypeEnum ServiceType,
    Guid ServiceGroupId, string ServiceGroupName, bool RequireLTRT, bool RequiredPerformaingPhyscian);

/// <summary>
/// Unlike the two records, this is changed in place: Rename and the percentage setters alter this
/// instance, which the owning row then saves. Percentage and IsIncrease feed
/// CalculateServicePrices: when IsIncrease is true, Percentage percent is added to the base price,
/// and when false it is subtracted.
/// </summary>
public class CoveragePlanMainPriceListValueObject(Guid id, string code, string name, decimal coveragePercentage, decimal percentage, bool isIncrease)
{
    public Guid Id { get; private set; } = id;
    public string Code { get; private set; } = code;
    public string Name { get; private set; } = name;
    public decimal CoveragePercentage { get; private set; } = coveragePercentage;
    public decimal Percentage { get; private set; } = percentage;
    public bool IsIncrease { get; private set; } = isIncrease;

    public void SetCoveragePercentage(decimal coveragePercentage) => CoveragePercentage = coveragePercentage;

    public void SetPercentage(decimal percentage) => Percentage = percentage;

    public void Rename(string code, string name) => (Code, Name) = (code, name);
}
