/*
 * Shared base types for modality schedules: the create/update and filter classes that performer
 * and procedure schedules extend. The generic service adds export and upload of one modality's
 * schedule file to the masterdata CRUD contract.
 */
using Melteria.Shared.Common;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Content;

namespace Melteria.Masterdata;

public class CreateUpdateModalityScheduleDto
{
    public Guid ModalityId { get; set; }
    public byte Day { get; set; }
    public TimeSpan Start { get; set; }
    public TimeSpan End { get; set; }
}

public class ModalityScheduleGetListDto : PagedAndSortedResultRequestDto
{
    public Guid? ModalityId { get; set; }
    public byte? Day { get; set; }
}

public interface IModalityScheduleAppService<TDto, TGetListDto, TCreateUpdateDto> : IMasterdataAppService<TDto, TGetListDto, TCreateUpdateDto>
{
    Task<IRemoteStreamContent> ExportAsync(Guid modalityId);
    Task<ResultDto> UploadAsync(Guid modalityId, IRemoteStreamContent excelSheet);
}
