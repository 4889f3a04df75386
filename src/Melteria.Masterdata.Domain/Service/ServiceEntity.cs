/*
 * Models a service as an aggregate whose state changes only through Create, a full-overwrite
 * Update, and two setters that refresh copied body part and classification data. Create assigns
 * the Id and then delegates to Update, so both paths share one mapping from UpdateServiceArgs.
 * Related records are kept as small value objects holding an id, code and name, which SetBodyPart
 * and SetClassification replace when the source record changes.
 */
using Melteria.Masterdata.Args.Service;
using Melteria.Masterdata.Enums;
using Volo.Abp.Domain.Entities;

namespace Melteria.Masterdata.Service;

public class ServiceEntity : AggregateRoot<Guid>, IUpdatable<UpdateServiceArgs>
{
    public string Code { get; private set; }
    public string HISCode { get; private set; }
    public string Name { get; private set; }
    public string SecondaryLanguageName { get; private set; }
    public string Description { get; private set; }
    public bool IsActive { get; private set; }
    public bool IsExtra { get; private set; }
    public int CheckAfter { get; private set; }
    public double DefaultProcudureTime { get; private set; }
    public string Preparation { get; private set; }
    public string Warning { get; private set; }
    public int ReportCount { get; private set; }
    public bool RequiredPerformaingPhyscian { get; private set; }
    public bool RequiresTechnician { get; private set; }
    /// <summary>
    /// Initialised to an empty list so reads before Update see no null.
    /// </summary>
    public List<ServiceBodyPartValueObject> BodyParts { get; private set; } = [];
    public ServiceClassificationValueObject Classification { get; private set; }
    public ServiceTypeEnum ServiceType { get; private set; }
    public ServiceServiceGroupValueObject ServiceGroup { get; private set; }
    public bool Taxable { get; private set; }
    public bool Discountable { get; private set; }
    public bool PreAuthorization { get; private set; }
    public bool Refundable { get; private set; }
    public string ERPCode { get; private set; }
    public string TAXCode { get; private set; }
    public bool SplitToRTAndLTWorkList { get; private set; }
    public bool PortableService { get; private set; }
    public GenderEnum ExamGender { get; private set; }
    public bool RequireReportedReport { get; private set; }
    public ReportStatusEnum? ReportLevel { get; private set; }
    public bool RequireVerifiedReport { get; private set; }
    public bool ShowOnWorklist { get; private set; }
    public bool RequireLTRT { get; private set; }
    public List<AdditionalRequiredServicesValueObject> AdditionalRequiredServices { get; private set; } = [];
    public decimal DefaultReportingTime { get; private set; }

    /// <summary>
    /// Private, so code outside the class must go through Create.
    /// </summary>
    private ServiceEntity()
    {
    }

    public static ServiceEntity Create(CreateServiceArgs args)
    {
        var service = new ServiceEntity { Id = args.Id };
        // Update sets every other field, so created and updated services follow the same mapping.
        service.Update(args);
        return service;
    }

    /// <summary>
    /// Overwrites every field from args rather than merging, so a null string or an omitted list in
    /// args replaces the stored value. Both lists are rebuilt as new lists, and a null list becomes
    /// empty.
    /// </summary>
    public void Update(UpdateServiceArgs args)
    {
        Code = args.Code;
        HISCode = args.HISCode;
        Name = args.Name;
        SecondaryLanguageName = args.SecondaryLanguageName;
        Description = args.Description;
        IsActive = args.IsActive;
        IsExtra = args.IsExtra;
        CheckAfter = args.CheckAfter;
        DefaultProcudureTime = args.DefaultProcudureTime;
        Preparation = args.Preparation;
        Warning = args.Warning;
        ReportCount = args.ReportCount;
        RequiredPerformaingPhyscian = args.RequiredPerformaingPhyscian;
        RequiresTechnician = args.RequiresTechnician;
        BodyParts = args.BodyParts?.Select(b => new ServiceBodyPartValueObject(b.Id, b.Code, b.Name)).ToList() ?? [];
        // A null Classification in args clears the stored classification.
        Classification = args.Classification == null ? null : new(args.Classification.Id, args.Classification.Code, args.Classification.Name);
        ServiceType = args.ServiceType;
        // No null check here: args.ServiceGroup must be non-null or this line throws
        // NullReferenceException.
        ServiceGroup = new(args.ServiceGroup.Id, args.ServiceGroup.Code, args.ServiceGroup.Name);
        Taxable = args.Taxable;
        Discountable = args.Discountable;
        PreAuthorization = args.PreAuthorization;
        Refundable = args.Refundable;
        ERPCode = args.ERPCode;
        TAXCode = args.TAXCode;
        SplitToRTAndLTWorkList = args.SplitToRTAndLTWorkList;
        PortableService = args.PortableService;
        ExamGender = args.ExamGender;
        RequireReportedReport = args.RequireReportedReport;
        ReportLevel = args.ReportLevel;
        RequireVerifiedReport = args.RequireVerifiedReport;
        ShowOnWorklist = args.ShowOnWorklist;
        RequireLTRT = args.RequireLTRT;
        // The args field is named Services; it fills AdditionalRequiredServices, and a null list
        // gives an empty one.
        AdditionalRequiredServices = args.Services?.Select(s => new AdditionalRequiredServicesValueObject(s.Id, s.Code, s.Name)).ToList() ?? [];
        DefaultReportingTime = args.DefaultReportingTime;
    }

    /// <summary>
    /// Rebuilds the list, replacing each entry whose BodyPartId matches with a new value object and
    /// keeping the others as they are. With entries for ids A and B, SetBodyPart(A, "X", "Y")
    /// yields a new value object for A with X and Y, followed by the old B entry. An id not in the
    /// list gives a copy with the same contents.
    /// </summary>
    public void SetBodyPart(Guid bodyPartId, string bodyPartCode, string bodyPartName)
        => BodyParts = BodyParts.Select(b => b.BodyPartId == bodyPartId ? new ServiceBodyPartValueObject(bodyPartId, bodyPartCode, bodyPartName) : b).ToList();

    /// <summary>
    /// Replaces the classification outright, even when none was set before.
    /// </summary>
    public void SetClassification(Guid classificationId, string classificationCode, string classificationName)
        => Classification = new(classificationId, classificationCode, classificationName);
}

/// <summary>
/// The four value object classes below take their values from primary constructor parameters and
/// have only private setters, so outside code cannot change them after construction.
/// </summary>
public class ServiceBodyPartValueObject(Guid bodyPartId, string bodyPartCode, string bodyPartName)
{
    public Guid BodyPartId { get; private set; } = bodyPartId;
    public string BodyPartCode { get; private set; } = bodyPartCode;
    public string BodyPartName { get; private set; } = bodyPartName;
}

public class ServiceClassificationValueObject(Guid classificationId, string classificationCode, string classificationName)
{
    public Guid ClassificationId { get; private set; } = classificationId;
    public string ClassificationCode { get; private set; } = classificationCode;
    public string ClassificationName { get; private set; } = classificationName;
}

public class ServiceServiceGroupValueObject(Guid serviceGroupId, string serviceGroupCode, string serviceGroupName)
{
    public Guid ServiceGroupId { get; private set; } = serviceGroupId;
    public string ServiceGroupCode { get; private set; } = serviceGroupCode;
    public string ServiceGroupName { get; private set; } = serviceGroupName;
}

public class AdditionalRequiredServicesValueObject(Guid additionalRequiredServiceId, string code, string name)
{
    public Guid AdditionalRequiredServiceId { get; private set; } = additionalRequiredServiceId;
    public string Code { get; private set; } = code;
    public string Name { get; private set; } = name;
}
