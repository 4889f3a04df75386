/*
 * Carries input for creating and updating coverage-plan service rows. The create args hold copies
 * of the plan, the service and an optional main price list, and inherit the price and flag fields
 * from the update args, so one object feeds both the entity factory and its update step.
 */
using Melteria.Masterdata.Enums;

namespace Melteria.Masterdata.Args.CoveragePlanService;

/// <summary>
/// Copied into the row's plan snapshot by SetCoveragePlan. Id is the key that the manager's plan
/// lookups match on.
/// </summary>
public class CreateUpdateCoveragePlanValueObjectArgs
{
    public Guid Id { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
    public bool LockSynchronization { get; set; }
    public bool ForceUseOfProviderServiceCode { get; set; }
}

public class CoveragePlanMainPriceListValueObjectArgs
{
    public Guid Id { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
    public decimal CoveragePercentage { get; set; }
    public decimal Percentage { get; set; }
    public bool IsIncrease { get; set; }
}

/// <summary>
/// ServiceId becomes the key of the row's service snapshot. ServiceGroupId is compared with stored
/// rows to detect a change of group.
/// </summary>
public class CreateUpdateCoveragePlanServiceValueObjectArgs
{
    public Guid ServiceId { get; set; }
    public string ServiceCode { get; set; }
    public string ServiceName { get; set; }
    public string SecondaryLanguageName { get; set; }
    public string ServiceHisCode { get; set; }
    public ServiceTypeEnum ServiceType { get; set; }
    public Guid ServiceGroupId { get; set; }
    public string ServiceGroupName { get; set; }
    public bool RequireLTRT { get; set; }
    public bool RequiredPerformaingPhyscian { get; set; }
}

/// <summary>
/// Inherits the update fields, so CoveragePlanServiceEntity.Create can pass this object straight to
/// Update. The entity accepts a null MainPriceList, but AddPriceListServiceAsync reads it.
/// </summary>
public class CreateCoveragePlanServiceArgs : UpdateCoveragePlanServiceArgs
{
    public Guid Id { get; set; }
    public CreateUpdateCoveragePlanValueObjectArgs CoveragePlan { get; set; }
    public CreateUpdateCoveragePlanServiceValueObjectArgs Service { get; set; }
    public CoveragePlanMainPriceListValueObjectArgs MainPriceList { get; set; }
}

/// <summary>
/// Every property here must have a property of the same name on CoveragePlanServiceEntity, because
/// the manager's UpdateAsync looks each one up by name and dereferences the result.
/// </summary>
public class UpdateCoveragePlanServiceArgs
{
    public decimal ServicePrice { get; set; }
    public decimal Deposit { get; set; }
    public decimal InsuranceCoveragePercentage { get; set; }
    public decimal InsuranceCoveragePrice { get; set; }
    public decimal PatientPrice { get; set; }
    public decimal PatientPercentage { get; set; }
    public string ProviderServiceCode { get; set; }
    public bool LockSynchronization { get; set; }
    public bool Taxable { get; set; }
    public bool Discountable { get; set; }
    public bool PreAuthorization { get; set; }
    public bool Refundable { get; set; }
    public decimal RefundablePercentage { get; set; }
    public decimal DefaultReportingTime { get; set; }
}
