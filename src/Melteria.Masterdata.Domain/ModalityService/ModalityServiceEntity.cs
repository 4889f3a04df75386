/*
 * Links a modality to a service and keeps copies of key fields of both as records, alongside the
 * active flag, suspension notes and time consumed. Create applies the mutable fields first and
 * then the two snapshots, and SetModality and SetService are also what the manager calls to
 * refresh those copies.
 */
using Melteria.Masterdata.Args.ModalityService;
using Melteria.Masterdata.Enums;
using Volo.Abp.Domain.Entities;

namespace Melteria.Masterdata.ModalityService;

public class ModalityServiceEntity : AggregateRoot<Guid>, IUpdatable<UpdateModalityServiceArgs>
{
    public ModalityServiceModalityValueObject Modality { get; private set; }
    public ModalityServiceServiceValueObject Service { get; private set; }
    public decimal TimeConsumed { get; private set; }
    public string SuspensionNotes { get; private set; }
    public bool Active { get; private set; }

    private ModalityServiceEntity()
    {
    }

    /// <summary>
    /// The args must carry non-null Modality and Service, because the setters read their members
    /// directly.
    /// </summary>
    public static ModalityServiceEntity Create(CreateModalityServiceArgs args)
    {
        var modalityService = new ModalityServiceEntity { Id = args.Id };
        modalityService.Update(args);
        modalityService.SetModality(args.Modality);
        modalityService.SetService(args.Service);
        return modalityService;
    }

    public void Update(UpdateModalityServiceArgs args)
    {
        Active = args.Active;
        SuspensionNotes = args.SuspensionNotes;
        TimeConsumed = args.TimeConsumed;
    }

    /// <summary>
    /// Changes only the time consumed and leaves the flag and notes as they are, unlike Update.
    /// </summary>
    public void UpdateTimeConsumed(decimal timeConsumed) => TimeConsumed = timeConsumed;

    public void SetModality(ModalityServiceModalityValueObjectArgs modality)
        => Modality = new(modality.Id, modality.Code, modality.Name, modality.PatientMaxWeight);

    public void SetService(ModalityServiceValueObjectArgs service)
        => Service = new(service.Id, service.Code, service.Name, service.SecondaryLanguageName, service.ExamGender);
}

/// <summary>
/// Records compare by value, so two snapshots with equal fields are equal.
/// </summary>
public record ModalityServiceModalityValueObject(Guid Id, string Code, string Name, decimal PatientMaxWeight);

public record ModalityServiceServiceValueObject(Guid Id, string Code, string Name, string SecondaryLanguageName, GenderEnum ExamGender);
