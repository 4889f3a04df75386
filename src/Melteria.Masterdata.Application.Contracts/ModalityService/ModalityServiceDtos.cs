/*
 * Data shapes for modality-service links. There is a read model with modality and service codes
 * and names copied in, and a reduced export row. The create input adds the two ids to the editable
 * update fields.
 */
using Melteria.Masterdata.Enums;
using Volo.Abp.Application.Dtos;

namespace Melteria.Masterdata.ModalityService;

public record ModalityServiceDto(Guid Id, Guid ModalityId, string ModalityCode, string ModalityName, Guid ServiceId, string ServiceCode,
    string ServiceName, decimal TimeConsumed, string SuspensionNotes, bool Active, GenderEnum ExamGender, decimal PatientMaxWeight);

public record ModalityServiceExportDto(string ModalityName, string ServiceName, decimal TimeConsumed, string SuspensionNotes, bool Active);

public class UpdateModalityServiceDto
{
    public bool Active { get; set; }
    public string SuspensionNotes { get; set; }
    public decimal TimeConsumed { get; set; }
}

/// <summary>
/// Create inherits the editable fields and adds the pair of ids that identify the link, so update
/// cannot change them.
/// </summary>
public class CreateModalityServiceDto : UpdateModalityServiceDto
{
    public Guid ModalityId { get; set; }
    public Guid ServiceId { get; set; }
}

public class ModalityServiceGetListDto : PagedAndSortedResultRequestDto
{
    public Guid? ModalityId { get; set; }
    public List<Guid> ServiceIds { get; set; }
    public bool? Active { get; set; }
}
