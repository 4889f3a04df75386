/*
 * Defines additional info types with a name, a validation pattern and one obligatoriness per kind
 * of owner. The manager adds nothing to MasterdataManager.
 */
using Melteria.Masterdata.Enums;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Melteria.Masterdata.AdditionalInfoType;

public class AdditionalInfoTypeEntity : AggregateRoot<Guid>
{
    public string Name { get; private set; }
    public string ValidationRegex { get; private set; }
    public ObligatorinessEnum UserObligatoriness { get; private set; }
    public ObligatorinessEnum PatientObligatoriness { get; private set; }
    public ObligatorinessEnum BranchObligatoriness { get; private set; }
    public ObligatorinessEnum RegisterationObligatoriness { get; private set; }
    public ObligatorinessEnum ProviderObligatoriness { get; private set; }

    private AdditionalInfoTypeEntity()
    {
    }

    /// <summary>
    /// Sets only Id and Name, so ValidationRegex starts null and every obligatoriness starts as
    /// Optional, the enum's zero value.
    /// </summary>
    public static AdditionalInfoTypeEntity Create(Guid id, string name) => new() { Id = id, Name = name };
}

public class AdditionalInfoTypeManager(IRepository<AdditionalInfoTypeEntity, Guid> repository) : MasterdataManager<AdditionalInfoTypeEntity>(repository);
