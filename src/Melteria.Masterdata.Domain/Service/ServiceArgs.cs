/*
 * Argument types that carry service data into the domain: create and update payloads for
 * ServiceEntity, and the optional criteria for filtered service queries. ServiceEntity.Update
 * copies every UpdateServiceArgs field and turns each ServiceValueObjectsArgs into the matching
 * value object.
 */
using Melteria.Masterdata.Enums;

namespace Melteria.Masterdata.Args.Service;

/// <summary>
/// Id, code and name of a referenced record. ServiceEntity.Update copies these three values into
/// the value object for the classification, service group, body parts or additional required
/// services.
/// </summary>
public class ServiceValueObjectsArgs
{
    public Guid Id { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
}

/// <summary>
/// Adds only the Id, so ServiceEntity.Create can set the key and then reuse Update for every other
/// field.
/// </summary>
public class CreateServiceArgs : UpdateServiceArgs
{
    public Guid Id { get; set; }
}

public class UpdateServiceArgs
{
    public string Code { get; set; }
    public string HISCode { get; set; }
    public string Name { get; set; }
    public string SecondaryLanguageName { get; set; }
    public string Description { get; set; }
    public bool IsActive { get; set; }
    public int CheckAfter { get; set; }
    public double DefaultProcudureTime { get; set; }
    public bool IsExtra { get; set; }
    public int ReportCount { get; set; }
    public bool RequiredPerformaingPhyscian { get; set; }
    public bool RequiresTechnician { get; set; }
    public string Preparation { get; set; }
    public string Warning { get; set; }
    /// <summary>
    /// May be null; the entity then stores no classification.
    /// </summary>
    public ServiceValueObjectsArgs Classification { get; set; }
    /// <summary>
    /// Must be set, because ServiceEntity.Update reads its members without a null check.
    /// </summary>
    public ServiceValueObjectsArgs ServiceGroup { get; set; }
    public ServiceTypeEnum ServiceType { get; set; }
    public bool Taxable { get; set; }
    public bool Discountable { get; set; }
    public bool PreAuthorization { get; set; }
    public bool Refundable { get; set; }
    public List<ServiceValueObjectsArgs> BodyParts { get; set; }
    public bool ShowOnWorklist { get; set; }
    public bool RequireLTRT { get; set; }
    public string ERPCode { get; set; }
    public string TAXCode { get; set; }
    public bool SplitToRTAndLTWorkList { get; set; }
    public bool PortableService { get; set; }
    public GenderEnum ExamGender { get; set; }
    public bool RequireReportedReport { get; set; }
    public ReportStatusEnum? ReportLevel { get; set; }
    public bool RequireVerifiedReport { get; set; }
    /// <summary>
    /// Becomes AdditionalRequiredServices on the entity; a null list becomes empty.
    /// </summary>
    public List<ServiceValueObjectsArgs> Services { get; set; }
    public decimal DefaultReportingTime { get; set; }
}

/// <summary>
/// Every criterion is optional: a null value or blank text adds no filter in
/// ServiceManager.CreateFilteredQuery.
/// </summary>
public class ServiceCreateFilteredQueryArgs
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
    /// Inclusive bounds on DefaultProcudureTime; either may be set alone.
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
    /// Null or empty means no filter; otherwise only services whose Id is in the list match.
    /// </summary>
    public List<Guid> Ids { get; set; }
}
