/*
 * Extension methods map modality-service entities to DTOs, list-query DTOs to filter args, create
 * and update DTOs to domain args, and modality or service entities to the args for the modality
 * and service parts of a modality-service. The entity-to-DTO mapping flattens the nested Modality
 * and Service into separate fields.
 */
using Melteria.Masterdata.Args.ModalityService;

namespace Melteria.Masterdata.ModalityService;

public static class ModalityServiceMapper
{
    /// <summary>
    /// source.Modality and source.Service are dereferenced directly. ExamGender is taken from the
    /// service and PatientMaxWeight from the modality.
    /// </summary>
    public static ModalityServiceDto ToModalityServiceDto(this ModalityServiceEntity source)
    {
        return new ModalityServiceDto(
            source.Id,
            source.Modality.Id,
            source.Modality.Code,
            source.Modality.Name,
            source.Service.Id,
            source.Service.Code,
            source.Service.Name,
            source.TimeConsumed,
            source.SuspensionNotes,
            source.Active,
            source.Service.ExamGender,
            source.Modality.PatientMaxWeight
        );
    }

    public static ModalityServiceCreateFilteredQueryArgs ToModalityServiceCreateFilteredQueryArgs(
        this ModalityServiceGetListDto source) => new()
        {
            ModalityId = source.ModalityId,
            ServiceIds = source.ServiceIds,
            Active = source.Active
        };

    /// <summary>
    /// The create args carry only the id and the editable fields; no modality or service is copied
    /// from the DTO here.
    /// </summary>
    public static CreateModalityServiceArgs ToCreateModalityServiceArgs(
        this CreateModalityServiceDto source, Guid id) => new()
        {
            Id = id,
            Active = source.Active,
            SuspensionNotes = source.SuspensionNotes,
            TimeConsumed = source.TimeConsumed
        };

    public static UpdateModalityServiceArgs ToUpdateModalityServiceArgs(
        this UpdateModalityServiceDto source) => new()
        {
            Active = source.Active,
            SuspensionNotes = source.SuspensionNotes,
            TimeConsumed = source.TimeConsumed
        };

    /// <summary>
    /// Two overloads share this name, one for a modality entity and one for a service entity, and
    /// the receiver's type picks between them.
    /// </summary>
    public static ModalityServiceModalityValueObjectArgs ToModalityServiceValueObjectArgs(
        this Modality.ModalityEntity source) => new()
        {
            Id = source.Id,
            Code = source.Code,
            Name = source.Name,
            PatientMaxWeight = source.PatientMaxWeight
        };

    public static ModalityServiceValueObjectArgs ToModalityServiceValueObjectArgs(
        this Service.ServiceEntity source) => new()
        {
            Id = source.Id,
            Code = source.Code,
            Name = source.Name,
            SecondaryLanguageName = source.SecondaryLanguageName,
            ExamGender = source.ExamGender
        };

    /// <summary>
    /// The export shape drops all ids and codes, keeping only names, time consumed, suspension
    /// notes and the active flag.
    /// </summary>
    public static ModalityServiceExportDto ToModalityServiceExportDto(this ModalityServiceDto source) => new(
        source.ModalityName,
        source.ServiceName,
        source.TimeConsumed,
        source.SuspensionNotes,
        source.Active
        );
}
