/*
 * Modality contracts. The read record nests the group, room, branch and questioner file, and the
 * export record flattens those to names. The create and update input refers to them by ids and
 * carries the questioner as a nested class. The list filter takes nullable criteria plus a list of
 * ids.
 */
using Melteria.Masterdata.ModalityGroup;
using Volo.Abp.Application.Dtos;

namespace Melteria.Masterdata.Modality;

/// <summary>
/// Room and ModalityQuestioner are annotated nullable while Branch is not, matching the optional
/// RoomId and the plain BranchId in the input.
/// </summary>
public record ModalityDto(Guid Id, string Code, string Name, string CommonName, ModalityGroupDto Group, int RoomNumber, decimal PatientMaxWeight,
    decimal PatientMaxWaistSize, string AEtitle, string PORT, string IP, string Location, bool IsActive, bool AllowDicomStore, bool AllowWorklist,
    bool ExculdeForReporting, string NotesAndRestrictions, ModalityValueObjectDto? Room, ModalityValueObjectDto Branch,
    ModalityQuestionerValueObjectDto? ModalityQuestioner, bool IsScheduleActive, bool AllowMixedScheduleReservation);

/// <summary>
/// Drops Id, the questioner and the scheduling flags, and keeps names for the group, room and
/// branch.
/// </summary>
public record ModalityExportDto(string Code, string Name, string CommonName, string GroupName, int RoomNumber, decimal PatientMaxWeight,
    decimal PatientMaxWaistSize, string AEtitle, string PORT, string IP, string Location, bool IsActive, bool AllowDicomStore, bool AllowWorklist,
    bool ExculdeForReporting, string NotesAndRestrictions, string RoomName, string BranchName);

public record ModalityValueObjectDto(Guid Id, string Code, string Name);

public record ModalityQuestionerValueObjectDto(Guid FileId, string FileName, string FilePath);

/// <summary>
/// Mutable input counterpart of ModalityQuestionerValueObjectDto, with the same three fields.
/// </summary>
public class ModalityQuestionerDto
{
    public Guid FileId { get; set; }
    public string FileName { get; set; }
    public string FilePath { get; set; }
}

public class CreateUpdateModalityDto
{
    public string Code { get; set; }
    public string Name { get; set; }
    public string CommonName { get; set; }
    public bool IsActive { get; set; }
    public Guid GroupId { get; set; }
    public int RoomNumber { get; set; }
    public decimal PatientMaxWeight { get; set; }
    public decimal PatientMaxWaistSize { get; set; }
    public string AEtitle { get; set; }
    public string PORT { get; set; }
    public string IP { get; set; }
    public string Location { get; set; }
    public bool AllowDicomStore { get; set; }
    public bool AllowWorklist { get; set; }
    public bool ExculdeForReporting { get; set; }
    public string NotesAndRestrictions { get; set; }
    /// <summary>
    /// RoomId can be null, while BranchId is a plain Guid that always holds a value.
    /// </summary>
    public Guid? RoomId { get; set; }
    public Guid BranchId { get; set; }
    public bool IsScheduleActive { get; set; }
    public bool AllowMixedScheduleReservation { get; set; }
    public ModalityQuestionerDto? ModalityQuestioner { get; set; }
}

public class ModalityGetListDto : PagedAndSortedResultRequestDto
{
    public string Code { get; set; }
    public string Name { get; set; }
    public string CommonName { get; set; }
    public Guid? GroupId { get; set; }
    public bool? IsActive { get; set; }
    public Guid? BranchId { get; set; }
    /// <summary>
    /// RoomNumber and RoomId are separate optional filters.
    /// </summary>
    public int? RoomNumber { get; set; }
    public Guid? RoomId { get; set; }
    public List<Guid> Ids { get; set; }
}
