/*
 * Static extension methods that convert modality data between entities, DTOs and manager args. The
 * entity-to-DTO path maps nested value objects through the small mappers at the end. The export
 * mapper flattens nested objects to their names. The create and update mappers build manager args
 * from the shared CreateUpdateModalityDto. They differ in how the id is supplied.
 */
using Melteria.Masterdata.Args.Modality;
using Melteria.Masterdata.ModalityGroup;

namespace Melteria.Masterdata.Modality;

public static class ModalityMapper
{
    /// <summary>
    /// Room and the questioner value object are null-conditional, so null stays null. Group and
    /// Branch are mapped without a null check; their mappers read properties, so a null one throws
    /// NullReferenceException.
    /// </summary>
    public static ModalityDto ToModalityDto(this ModalityEntity source)
    {
        return new ModalityDto(
            source.Id,
            source.Code,
            source.Name,
            source.CommonName,
            source.Group.ToModalityGroupDto(),
            source.RoomNumber,
            source.PatientMaxWeight,
            source.PatientMaxWaistSize,
            source.AEtitle,
            source.PORT,
            source.IP,
            source.Location,
            source.IsActive,
            source.AllowDicomStore,
            source.AllowWorklist,
            source.ExculdeForReporting,
            source.NotesAndRestrictions,
            source.Room?.ToModalityValueObjectDto(),
            source.Branch.ToModalityValueObjectDto(),
            source.modalityQuestionerValueObject?.ToModalityQuestionerValueObjectDto(),
            source.IsScheduleActive,
            source.AllowMixedScheduleReservation);
    }

    /// <summary>
    /// The export row holds no id, questioner or schedule flags. Group, room and branch are reduced
    /// to their names, and a null room becomes an empty string. Branch is dereferenced directly and
    /// must not be null.
    /// </summary>
    public static ModalityExportDto ToModalityExportDto(this ModalityDto source)
    {
        return new ModalityExportDto(
            source.Code,
            source.Name,
            source.CommonName,
            source.Group.Name,
            source.RoomNumber,
            source.PatientMaxWeight,
            source.PatientMaxWaistSize,
            source.AEtitle,
            source.PORT,
            source.IP,
            source.Location,
            source.IsActive,
            source.AllowDicomStore,
            source.AllowWorklist,
            source.ExculdeForReporting,
            source.NotesAndRestrictions,
            source.Room == null ? string.Empty : source.Room.Name,
            source.Branch.Name);
    }

    /// <summary>
    /// GroupId on the list DTO is renamed to ModalityGroupId. All filter values, including Ids, are
    /// passed through unchanged.
    /// </summary>
    public static ModalityCreateFilteredQueryArgs ToModalityCreateFilteredQueryArgs(this ModalityGetListDto source)
    {
        return new ModalityCreateFilteredQueryArgs
        {
            Code = source.Code,
            Name = source.Name,
            CommonName = source.CommonName,
            ModalityGroupId = source.GroupId,
            IsActive = source.IsActive,
            BranchId = source.BranchId,
            RoomNumber = source.RoomNumber,
            RoomId = source.RoomId,
            Ids = source.Ids
        };
    }

    /// <summary>
    /// The caller supplies the new entity's id; the DTO carries none. A null ModalityQuestioner
    /// maps to a null questioner value object.
    /// </summary>
    public static CreateModalityArgs ToCreateModalityArgs(this CreateUpdateModalityDto source, Guid id)
    {
        return new CreateModalityArgs
        {
            Id = id,
            Code = source.Code,
            Name = source.Name,
            CommonName = source.CommonName,
            IsActive = source.IsActive,
            RoomNumber = source.RoomNumber,
            PatientMaxWeight = source.PatientMaxWeight,
            PatientMaxWaistSize = source.PatientMaxWaistSize,
            AEtitle = source.AEtitle,
            PORT = source.PORT,
            IP = source.IP,
            Location = source.Location,
            AllowDicomStore = source.AllowDicomStore,
            AllowWorklist = source.AllowWorklist,
            ExculdeForReporting = source.ExculdeForReporting,
            NotesAndRestrictions = source.NotesAndRestrictions,
            IsScheduleActive = source.IsScheduleActive,
            AllowMixedScheduleReservation = source.AllowMixedScheduleReservation,
            modalityQuestionerValueObject = source.ModalityQuestioner != null
                ? source.ModalityQuestioner.ToModalityQuestionerValueObjectArgs()
                : null
        };
    }

    /// <summary>
    /// No id is set here. The caller must identify the modality being updated separately. The
    /// questioner follows the same null rule as the create mapper.
    /// </summary>
    public static UpdateModalityArgs ToUpdateModalityArgs(this CreateUpdateModalityDto source)
    {
        return new UpdateModalityArgs
        {
            Code = source.Code,
            Name = source.Name,
            CommonName = source.CommonName,
            IsActive = source.IsActive,
            RoomNumber = source.RoomNumber,
            PatientMaxWeight = source.PatientMaxWeight,
            PatientMaxWaistSize = source.PatientMaxWaistSize,
            AEtitle = source.AEtitle,
            PORT = source.PORT,
            IP = source.IP,
            Location = source.Location,
            AllowDicomStore = source.AllowDicomStore,
            AllowWorklist = source.AllowWorklist,
            ExculdeForReporting = source.ExculdeForReporting,
            NotesAndRestrictions = source.NotesAndRestrictions,
            IsScheduleActive = source.IsScheduleActive,
            AllowMixedScheduleReservation = source.AllowMixedScheduleReservation,
            modalityQuestionerValueObject = source.ModalityQuestioner != null
                ? source.ModalityQuestioner.ToModalityQuestionerValueObjectArgs()
                : null
        };
    }

    /// <summary>
    /// The room and branch value objects both map to the same id, code and name DTO shape, so
    /// consumers cannot tell them apart by type.
    /// </summary>
    public static ModalityValueObjectDto ToModalityValueObjectDto(this ModalityRoomValueObject source)
    {
        return new ModalityValueObjectDto(source.RoomId, source.RoomCode, source.RoomName);
    }

    public static ModalityValueObjectDto ToModalityValueObjectDto(this ModalityBranchValueObject source)
    {
        return new ModalityValueObjectDto(source.BranchId, source.BranchCode, source.BranchName);
    }

    public static ModalityQuestionerValueObjectDto ToModalityQuestionerValueObjectDto(
        this ModalityQuestionerValueObject source)
    {
        return new ModalityQuestionerValueObjectDto(source.FileId, source.FileName, source.FilePath);
    }

    /// <summary>
    /// Only the group id and name are carried over.
    /// </summary>
    public static ModalityGroupDto ToModalityGroupDto(this ModalityGroupValueObject source)
    {
        return new ModalityGroupDto(source.ModalityGroupId, source.ModalityGroupName);
    }

    /// <summary>
    /// Copies the three file fields one to one. Callers above check for null before calling, since
    /// a null source would throw here.
    /// </summary>
    public static ModalityQuestionerValueObjectArgs ToModalityQuestionerValueObjectArgs(
        this ModalityQuestionerDto source)
    {
        return new ModalityQuestionerValueObjectArgs
        {
            FileId = source.FileId, FileName = source.FileName, FilePath = source.FilePath
        };
    }
}
