/*
 * Modality aggregate holding its settings, an optional questioner file, and embedded copies of its
 * room, branch and group. Create sets the Id and reuses Update, so both paths share one assignment
 * routine. Later, the room and branch copies can be refreshed on their own through SetRoom and
 * SetBranch, and RemoveQuestioner clears the questioner.
 */
using Melteria.Masterdata.Args.Modality;
using Volo.Abp.Domain.Entities;

namespace Melteria.Masterdata.Modality;

public class ModalityEntity : AggregateRoot<Guid>, IUpdatable<UpdateModalityArgs>
{
    public string Code { get; private set; }
    public string Name { get; private set; }
    public string CommonName { get; private set; }
    /// <summary>
    /// Holds only an id and a name, so the code passed in the args is not stored.
    /// </summary>
    public ModalityGroupValueObject Group { get; private set; }
    /// <summary>
    /// A plain number kept apart from the Room reference; Update sets each from its own argument.
    /// </summary>
    public int RoomNumber { get; private set; }
    public decimal PatientMaxWeight { get; private set; }
    public decimal PatientMaxWaistSize { get; private set; }
    public string AEtitle { get; private set; }
    public string PORT { get; private set; }
    public string IP { get; private set; }
    public string Location { get; private set; }
    public bool IsActive { get; private set; }
    public bool AllowDicomStore { get; private set; }
    public bool AllowWorklist { get; private set; }
    public bool ExculdeForReporting { get; private set; }
    public string NotesAndRestrictions { get; private set; }
    public ModalityRoomValueObject Room { get; private set; }
    public ModalityBranchValueObject Branch { get; private set; }
    public ModalityQuestionerValueObject modalityQuestionerValueObject { get; private set; }
    public bool IsScheduleActive { get; private set; }
    public bool AllowMixedScheduleReservation { get; private set; }

    private ModalityEntity()
    {
    }

    public static ModalityEntity Create(CreateModalityArgs args)
    {
        var modality = new ModalityEntity { Id = args.Id };
        modality.Update(args);
        return modality;
    }

    public void Update(UpdateModalityArgs args)
    {
        Code = args.Code;
        Name = args.Name;
        CommonName = args.CommonName;
        IsActive = args.IsActive;
        RoomNumber = args.RoomNumber;
        PatientMaxWeight = args.PatientMaxWeight;
        PatientMaxWaistSize = args.PatientMaxWaistSize;
        AEtitle = args.AEtitle;
        PORT = args.PORT;
        IP = args.IP;
        Location = args.Location;
        AllowDicomStore = args.AllowDicomStore;
        AllowWorklist = args.AllowWorklist;
        ExculdeForReporting = args.ExculdeForReporting;
        NotesAndRestrictions = args.NotesAndRestrictions;
        IsScheduleActive = args.IsScheduleActive;
        AllowMixedScheduleReservation = args.AllowMixedScheduleReservation;
        var questioner = args.modalityQuestionerValueObject;
        // Questioner and Room are replaced outright, so a null argument clears them.
        modalityQuestionerValueObject = questioner == null ? null : new(questioner.FileId, questioner.FileName, questioner.FilePath);
        Room = args.Room == null ? null : new(args.Room.Id, args.Room.Code, args.Room.Name);
        // Branch and Group change only when supplied, and a null keeps the old value, so Update
        // can never clear either.
        if (args.Branch != null)
        {
            SetBranch(args.Branch);
        }
        if (args.Group != null)
        {
            // Built here rather than through a setter, and args.Group.Code is dropped because the
            // record has no code field.
            Group = new(args.Group.Id, args.Group.Name);
        }
    }

    /// <summary>
    /// The manager's bulk refresh uses this when a room's code or name changes.
    /// </summary>
    public void SetRoom(ModalityValueObjectArgs room) => Room = new(room.Id, room.Code, room.Name);

    public void SetBranch(ModalityValueObjectArgs branch) => Branch = new(branch.Id, branch.Code, branch.Name);

    /// <summary>
    /// Only clears the reference; no file is touched here.
    /// </summary>
    public void RemoveQuestioner() => modalityQuestionerValueObject = null;
}

public record ModalityRoomValueObject(Guid RoomId, string RoomCode, string RoomName);

public record ModalityBranchValueObject(Guid BranchId, string BranchCode, string BranchName);

public record ModalityGroupValueObject(Guid ModalityGroupId, string ModalityGroupName);

public record ModalityQuestionerValueObject(Guid FileId, string FileName, string FilePath);
