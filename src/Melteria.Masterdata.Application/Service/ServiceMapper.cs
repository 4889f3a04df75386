/*
 * Hand-written extension methods that convert service entities and DTOs into other shapes: the
 * full service DTO, compact id/code/name value DTOs, filter query arguments and two Excel export
 * DTOs. Each method copies fields directly without lookups or validation, so a property added to a
 * source type appears in the output only once it is copied here. ToExportFullServiceToExcelDto
 * produces the row type that ServiceExcelHelper's export writes, flattening nested objects to
 * their names.
 */
using AutoMapper;
using Melteria.Masterdata.Args.Service;
using Melteria.Masterdata.BodyPart;
using System.Linq;

namespace Melteria.Masterdata.Service;

public static class ServiceMapper
{

    /// <summary>
    /// Uses the positional constructor, so the argument order must match ServiceDto's parameter
    /// order exactly. Classification and AdditionalRequiredServices go through ?. and stay null
    /// when null, while BodyParts and ServiceGroup are dereferenced directly and throw
    /// NullReferenceException if null.
    /// </summary>
    public static ServiceDto ToServiceDto(this ServiceEntity source)
    {
        return new ServiceDto(
                source.Id,
                source.Code,
                source.HISCode,
                source.Name,
                source.SecondaryLanguageName,
                source.Description,
                source.IsActive,
                source.IsExtra,
                source.CheckAfter,
                source.DefaultProcudureTime,
                source.Preparation,
                source.Warning,
                source.ReportCount,
                source.RequiredPerformaingPhyscian,
                source.BodyParts.Select(x => x.ToServiceValueObjectDto()).ToList(),
                source.Classification?.ToServiceValueObjectDto(),
                source.ServiceType,
                source.ServiceGroup.ToServiceValueObjectDto(),
                source.Taxable,
                source.Discountable,
                source.PreAuthorization,
                source.Refundable,
                source.ERPCode,
                source.TAXCode,
                source.SplitToRTAndLTWorkList,
                source.PortableService,
                source.ExamGender,
                source.RequireReportedReport,
                source.ReportLevel,
                source.RequireVerifiedReport,
                source.ShowOnWorklist,
                source.RequireLTRT,
                source.AdditionalRequiredServices?.Select(x => x.ToServiceValueObjectDto()).ToList(),
                source.DefaultReportingTime,
                source.RequiresTechnician
        );
    }

    /// <summary>
    /// Each ToServiceValueObjectDto overload flattens its value object to the same (id, code, name)
    /// triple, so body parts, classification, service group and additional services share one DTO
    /// shape.
    /// </summary>
    public static ServiceValueObjectDto ToServiceValueObjectDto(this ServiceBodyPartValueObject source)
    {
        return new ServiceValueObjectDto(
                source.BodyPartId,
                source.BodyPartCode,
                source.BodyPartName
            );
    }

    public static ServiceValueObjectDto ToServiceValueObjectDto(this ServiceClassificationValueObject source)
    {
        return new ServiceValueObjectDto(
                source.ClassificationId,
                source.ClassificationCode,
                source.ClassificationName
        );
    }

    public static ServiceValueObjectDto ToServiceValueObjectDto(this ServiceServiceGroupValueObject source)
    {
        return new ServiceValueObjectDto(
             source.ServiceGroupId,
                source.ServiceGroupCode,
                source.ServiceGroupName
        );
    }


    /// <summary>
    /// The id comes from AdditionalRequiredServiceId, while code and name come from the plain Code
    /// and Name properties.
    /// </summary>
    public static ServiceValueObjectDto ToServiceValueObjectDto(this AdditionalRequiredServicesValueObject source)
    {
        return new ServiceValueObjectDto(
                source.AdditionalRequiredServiceId,
                source.Code,
                source.Name
        );
    }


    /// <summary>
    /// Copies the list filter fields one to one into query arguments, including the procedure-time
    /// from/to bounds and the Ids list; values are passed through unchanged, nulls included.
    /// </summary>
    public static ServiceCreateFilteredQueryArgs ToServiceCreateFilteredQueryArgs(this ServiceGetListDto source)
    {
        return new ServiceCreateFilteredQueryArgs
        {
            Code = source.Code,
            HISCode = source.HISCode,
            Name = source.Name,
            SecondaryLanguageName = source.SecondaryLanguageName,
            Description = source.Description,
            IsActive = source.IsActive,
            ExamGender = source.ExamGender,
            CheckAfter = source.CheckAfter,
            DefaultProcudureTimeFrom = source.DefaultProcudureTimeFrom,
            DefaultProcudureTimeTo = source.DefaultProcudureTimeTo,
            ReportCount = source.ReportCount,
            RequiredPerformaingPhyscian = source.RequiredPerformaingPhyscian,
            ClassificationId = source.ClassificationId,
            ServiceType = source.ServiceType,
            ServiceGroupId = source.ServiceGroupId,
            Taxable = source.Taxable,
            Discountable = source.Discountable,
            PreAuthorization = source.PreAuthorization,
            Refundable = source.Refundable,
            Ids = source.Ids
        };
    }

    /// <summary>
    /// Reduces a body part entity to its id, code and name; the ServiceEntity overload below does
    /// the same for services.
    /// </summary>
    public static ServiceValueObjectsArgs ToServiceValueObjectsArgs(this BodyPartEntity source)
    {
        return new ServiceValueObjectsArgs
        {
            Id = source.Id,
            Code = source.Code,
            Name = source.Name
        };
    }


    public static ServiceValueObjectsArgs ToServiceValueObjectsArgs(this ServiceEntity source)
    {
        return new ServiceValueObjectsArgs
        {
            Id = source.Id,
            Code = source.Code,
            Name = source.Name
        };
    }


    /// <summary>
    /// Only Id and Name are copied, which is enough for a name-based reference list.
    /// </summary>
    public static ExportServiceToExcelDto ToExportServiceToExcelDto(this ServiceEntity source)
    {
        return new ExportServiceToExcelDto
        {
            Id = source.Id,
            Name = source.Name
        };
    }

    /// <summary>
    /// Only the first body part's name is exported: body parts [Head, Neck] give "Head", and an
    /// empty list gives null. A null classification gives null, and ServiceType and ExamGender are
    /// converted with ToString. Id, ReportLevel, RequireReportedReport, RequiresTechnician and the
    /// additional required services are not copied.
    /// </summary>
    public static ExportFullServiceToExcelDto ToExportFullServiceToExcelDto(this ServiceDto source)
    {
        return new ExportFullServiceToExcelDto
        {
            Code = source.Code,
            HISCode = source.HISCode,
            Name = source.Name,
            SecondaryLanguageName = source.SecondaryLanguageName,
            Description = source.Description,
            IsActive = source.IsActive,
            IsExtra = source.IsExtra,
            CheckAfter = source.CheckAfter,
            DefaultProcudureTime = source.DefaultProcudureTime,
            Preparation = source.Preparation,
            Warning = source.Warning,
            ReportCount = source.ReportCount,
            RequiredPerformaingPhyscian = source.RequiredPerformaingPhyscian,
            BodyPart = source.BodyParts.Select(x=>x.Name).FirstOrDefault(),
            Classification = source.Classification?.Name,
            ServiceType = source.ServiceType.ToString(),
            ServiceGroup = source.ServiceGroup.Name,
            Taxable = source.Taxable,
            Discountable = source.Discountable,
            PreAuthorization = source.PreAuthorization,
            Refundable = source.Refundable,
            ERPCode = source.ERPCode,
            TAXCode = source.TAXCode,
            SplitToRTAndLTWorkList = source.SplitToRTAndLTWorkList,
            PortableService = source.PortableService,
            ExamGender = source.ExamGender.ToString(),
            RequireVerifiedReport = source.RequireVerifiedReport,
            ShowOnWorklist = source.ShowOnWorklist,
            RequireLTRT = source.RequireLTRT,
            DefaultReportingTime = source.DefaultReportingTime
        };
    }

}
