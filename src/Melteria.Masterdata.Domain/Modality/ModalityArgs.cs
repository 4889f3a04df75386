/*
 * Inputs for the modality aggregate. The create args add only an Id to the update args.
 * ModalityValueObjectArgs serves the branch, room and group references alike, and the questioner
 * args describe a stored file. Every field of the filter args is optional.
 */
namespace Melteria.Masterdata.Args.Modality;

public class CreateModalityArgs : UpdateModalityArgs
{
    public Guid Id { get; set; }
}

public class UpdateModalityArgs
{
    public string Code { get; set; }
    public string Name { get; set; }
    public string CommonName { get; set; }
    public bool IsActive { get; set; }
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
    public bool IsScheduleActive { get; set; }
    public bool AllowMixedScheduleReservation { get; set; }
    /// <summary>
    /// A null here clears the questioner on update, while a null Branch or Group leaves the stored
    /// reference as it was.
    /// </summary>
    public ModalityQuestionerValueObjectArgs modalityQuestionerValueObject { get; set; }
    public ModalityValueObjectArgs Branch { get; set; }
    public ModalityValueObjectArgs Room { get; set; }
    public ModalityValueObjectArgs Group { get; set; }
}

public class ModalityValueObjectArgs
{
    public Guid Id { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
}

public class ModalityQuestionerValueObjectArgs
{
    public Guid FileId { get; set; }
    public string FileName { get; set; }
    public string FilePath { get; set; }
}

public class ModalityCreateFilteredQueryArgs
{
    public string Code { get; set; }
    public string Name { get; set; }
    public string CommonName { get; set; }
    public Guid? ModalityGroupId { get; set; }
    public bool? IsActive { get; set; }
    public Guid? BranchId { get; set; }
    public int? RoomNumber { get; set; }
    public Guid? RoomId { get; set; }
    /// <summary>
    /// A null or empty list adds no condition; otherwise only modalities whose id is in the list
    /// are kept.
    /// </summary>
    public List<Guid> Ids { get; set; }
}
