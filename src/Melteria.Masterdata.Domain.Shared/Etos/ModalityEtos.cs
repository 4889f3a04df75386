/*
 * Two messages identifying a modality by id within an optional tenant; they differ only in type.
 */
namespace Melteria.Masterdata.Modality;

public class ModalityChangedDistributedEto
{
    public Guid? TenantId { get; set; }
    public Guid ModalityId { get; set; }
}

public class ModalityScheduleChangedDistributedEto
{
    public Guid? TenantId { get; set; }
    public Guid ModalityId { get; set; }
}
