/*
 * Service catalogue data shapes. The wide read model shows body parts, classification, group and
 * additional services as id-code-name objects. The filter has optional criteria and ranges, and
 * the create/update input refers to those relations by id only. Of the two export rows, one
 * flattens relations and enums to strings.
 */
using Melteria.Masterdata.Enums;
using Volo.Abp.Application.Dtos;

namespace Melteria.Masterdata.Service;

/// <summary>
/// Classification is the only nullable single relation. ServiceGroup is declared non-null, and
/// AdditionalRequiredServices is declared nullable rather than empty.
/// </summary>
public record ServiceDto(Guid Id, string Code, string HISCode, string Name, string SecondaryLanguageName, string Description,
    bool IsActive, bool IsExtra, int CheckAfter, double DefaultProcudureTime, string Preparation, string Warning, int ReportCount,
    bool RequiredPerformaingPhyscian, List<ServiceValueObjectDto> BodyParts, ServiceValueObjectDto? Classification,
    ServiceTypeEnum ServiceType, ServiceValueObjectDto ServiceGroup, bool Taxable, bool Discountable, bool PreAuthorization,
    bool Refundable, string ERPCode, string TAXCode, bool SplitToRTAndLTWorkList, bool PortableService, GenderEnum ExamGender,
    bool RequireReportedReport, ReportStatusEnum? ReportLevel, bool RequireVerifiedReport, bool ShowOnWorklist, bool RequireLTRT,
    List<ServiceValueObjectDto>? AdditionalRequiredServices, decimal DefaultReportingTime, bool RequiresTechnician);

/// <summary>
/// Shared shape for related entities shown on a service: id, code and name.
/// </summary>
public record ServiceValueObjectDto(Guid Id, string Code, string Name);

/// <summary>
/// One entry per service, pairing its name with its preparation text, as returned by
/// GetPreparationsByServiceIdsAsync.
/// </summary>
public record ServicePreparationDto(Guid ServiceId, string Name, string Preparation);

public class ServiceGetListDto : PagedAndSortedResultRequestDto
{
    public string Code { get; set; }
    public string HISCode { get; set; }
    public string Name { get; set; }
    public string SecondaryLanguageName { get; set; }
    public string Description { get; set; }
    public bool? IsActive { get; set; }
    public GenderEnum? ExamGender { get; set; }
    public int? CheckAfter { get; set; }
    /// <summary>
    /// Lower and upper bounds of a DefaultProcudureTime range filter, each optional.
    /// </summary>
    public double? DefaultProcudureTimeFrom { get; set; }
    public double? DefaultProcudureTimeTo { get; set; }
    public int? ReportCount { get; set; }
    public bool? RequiredPerformaingPhyscian { get; set; }
    public Guid? ClassificationId { get; set; }
    public ServiceTypeEnum? ServiceType { get; set; }
    public Guid? ServiceGroupId { get; set; }
    public bool? Taxable { get; set; }
    public bool? Discountable { get; set; }
    public bool? PreAuthorization { get; set; }
    public bool? Refundable { get; set; }
    /// <summary>
    /// Filters by a set of service ids rather than a single value.
    /// </summary>
    public List<Guid> Ids { get; set; }
}

public class CreateUpdateServiceDto
{
    public string Code { get; set; }
    public string HISCode { get; set; }
    public string Name { get; set; }
    public string SecondaryLanguageName { get; set; }
    public string Description { get; set; }
    public bool IsActive { get; set; }
    public bool IsExtra { get; set; }
    public int CheckAfter { get; set; }
    public double DefaultProcudureTime { get; set; }
    public string Preparation { get; set; }
    public string Warning { get; set; }
    public int ReportCount { get; set; }
    public bool RequiredPerformaingPhyscian { get; set; }
    public bool RequiresTechnician { get; set; }
    /// <summary>
    /// Relations are sent by id only, and the read model returns them as ServiceValueObjectDto with
    /// code and name.
    /// </summary>
    public List<Guid> BodyPartIds { get; set; }
    /// <summary>
    /// Only the classification is optional. ServiceGroupId is a plain Guid, so an unset group
    /// arrives as Guid.Empty.
    /// </summary>
    public Guid? ClassificationId { get; set; }
    public ServiceTypeEnum ServiceType { get; set; }
    public Guid ServiceGroupId { get; set; }
    public bool Taxable { get; set; }
    public bool Discountable { get; set; }
    public bool PreAuthorization { get; set; }
    public bool Refundable { get; set; }
    public string ERPCode { get; set; }
    public string TAXCode { get; set; }
    public bool SplitToRTAndLTWorkList { get; set; }
    public bool PortableService { get; set; }
    public GenderEnum ExamGender { get; set; }
    public bool RequireReportedReport { get; set; }
    public ReportStatusEnum? ReportLevel { get; set; }
    public bool RequireVerifiedReport { get; set; }
    public bool ShowOnWorklist { get; set; }
    public bool RequireLTRT { get; set; }
    /// <summary>
    /// Named RequiresAdditionalServiceIds here but returned as AdditionalRequiredServices in
    /// ServiceDto.
    /// </summary>
    public List<Guid> RequiresAdditionalServiceIds { get; set; }
    public decimal DefaultReportingTime { get; set; }
}

/// <summary>
/// Export row built on the shared ExportToExcelBaseDto with no fields of its own.
/// </summary>
public class ExportServiceToExcelDto : ExportToExcelBaseDto;

/// <summary>
/// Flat export row in which relations and enums become strings. RequiresTechnician,
/// RequireReportedReport, ReportLevel and the additional service ids from the input do not appear
/// in it.
/// </summary>
public class ExportFullServiceToExcelDto
{
    public string Code { get; set; }
    public string HISCode { get; set; }
    public string Name { get; set; }
    public string SecondaryLanguageName { get; set; }
    public string Description { get; set; }
    public bool IsActive { get; set; }
    public bool IsExtra { get; set; }
    public int CheckAfter { get; set; }
    public double DefaultProcudureTime { get; set; }
    public string Preparation { get; set; }
    public string Warning { get; set; }
    public int ReportCount { get; set; }
    public bool RequiredPerformaingPhyscian { get; set; }
    /// <summary>
    /// A single string, whereas services carry a list of body parts.
    /// </summary>
    public string BodyPart { get; set; }
    public string Classification { get; set; }
    public string ServiceType { get; set; }
    public string ServiceGroup { get; set; }
    public bool Taxable { get; set; }
    public bool Discountable { get; set; }
    public bool PreAuthorization { get; set; }
    public bool Refundable { get; set; }
    public string ERPCode { get; set; }
    public string TAXCode { get; set; }
    public bool SplitToRTAndLTWorkList { get; set; }
    public bool PortableService { get; set; }
    public string ExamGender { get; set; }
    public bool RequireVerifiedReport { get; set; }
    public bool ShowOnWorklist { get; set; }
    public bool RequireLTRT { get; set; }
    public decimal DefaultReportingTime { get; set; }
}
