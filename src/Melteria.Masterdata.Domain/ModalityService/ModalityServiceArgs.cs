/*
 * Argument shapes for a modality-service link: the update part carries the active flag, notes and
 * time consumed, while creation adds the Id and the modality and service snapshot args, which the
 * manager also uses to refresh those copies.
 */
using Melteria.Masterdata.Enums;

namespace Melteria.Masterdata.Args.ModalityService;

public class CreateModalityServiceArgs : UpdateModalityServiceArgs
{
    public Guid Id { get; set; }
    public ModalityServiceModalityValueObjectArgs Modality { get; set; }
    public ModalityServiceValueObjectArgs Service { get; set; }
}

public class UpdateModalityServiceArgs
{
    public bool Active { get; set; }
    public string SuspensionNotes { get; set; }
    public decimal TimeConsumed { get; set; }
}

public class ModalityServiceModalityValueObjectArgs
{
    public Guid Id { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
    public decimal PatientMaxWeight { get; set; }
}

public class ModalityServiceValueObjectArgs
{
    public Guid Id { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
    public string SecondaryLanguageName { get; set; }
    public GenderEnum ExamGender { get; set; }
}

public class ModalityServiceCreateFilteredQueryArgs
{
    public Guid? ModalityId { get; set; }
    /// <summary>
    /// A null or empty list means no service filter; otherwise a row matches when its service id is
    /// in the list.
    /// </summary>
    public List<Guid> ServiceIds { get; set; }
    public bool? Active { get; set; }
}
