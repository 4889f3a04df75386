/*
 * Coverage-plan service rows describe one service's pricing and behaviour inside one coverage
 * plan. The read record adds codes, names, a MainPriceListId and further flags that the input
 * lacks. The create and update input carries only the plan and service ids plus editable prices,
 * percentages and flags.
 */
using Volo.Abp.Application.Dtos;

namespace Melteria.Masterdata.CoveragePlanService;

/// <summary>
/// Positional record with twenty-six parameters, many of them adjacent decimals and bools, so
/// swapped arguments of the same type still compile.
/// </summary>
public record CoveragePlanServiceDto(Guid Id, Guid CoveragePlanId, string CoveragePlanCode, Guid ServiceId, string ServiceCode, string ServiceHISCode,
    string ServiceName, decimal ServicePrice, decimal Deposit, decimal InsuranceCoveragePercentage, decimal PatientPercentage, decimal InsuranceCoveragePrice,
    decimal PatientPrice, string ProviderServiceCode, bool LockSynchronization, bool Taxable, bool Discountable, bool PreAuthorization, bool Refundable,
    bool RequireLTRT, bool RequiredPerformaingPhyscian, decimal RefundablePercentage, Guid? MainPriceListId, bool ForceUseOfProviderServiceCode,
    decimal DefaultReportingTime, string SecondaryLanguageName);

public class CreateUpdateCoveragePlanServiceDto
{
    public Guid CoveragePlanId { get; set; }
    public Guid ServiceId { get; set; }
    public decimal ServicePrice { get; set; }
    public decimal Deposit { get; set; }
    public decimal InsuranceCoveragePrice { get; set; }
    public decimal InsuranceCoveragePercentage { get; set; }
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

public class CoveragePlanServiceGetListDto : PagedAndSortedResultRequestDto
{
    public Guid CoveragePlanId { get; set; }
    public List<Guid> ServiceIds { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// Nullable, unlike the other flags in these DTOs, so the filter can be left unset.
    /// </summary>
    public bool? LockSynchronization { get; set; }
    public string Code { get; set; }
}
