/*
 * Contract for the links between modalities and services. It offers CRUD with result wrapping,
 * export of a filtered list and bulk upload, plus lookups that resolve room links, modality ids
 * and group ids from service ids.
 */
using Melteria.Shared.Common;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Content;

namespace Melteria.Masterdata.ModalityService;

public interface IModalityServiceAppService : IApplicationService
{
    /// <summary>
    /// The value is declared nullable, so a successful result may still carry no link.
    /// </summary>
    Task<ResultDto<ModalityServiceDto?>> GetAsync(Guid id);
    Task<ResultDto<PagedResultDto<ModalityServiceDto>>> GetListAsync(ModalityServiceGetListDto input);
    Task<ResultDto<ModalityServiceDto>> CreateAsync(CreateModalityServiceDto input);
    Task<ResultDto<ModalityServiceDto>> UpdateAsync(Guid id, UpdateModalityServiceDto input);
    Task<ResultDto> DeleteAsync(Guid id);
    Task<IRemoteStreamContent> ExportAsync(ModalityServiceGetListDto input);
    Task<ResultDto> UploadAsync(IRemoteStreamContent excelSheet);
    /// <summary>
    /// Finds one link by room and service, and its value is declared nullable.
    /// </summary>
    Task<ResultDto<ModalityServiceDto?>> GetModalityServiceWithRoomAndServiceIdAsync(Guid roomId, Guid serviceId);
    Task<ResultDto<List<Guid>>> GetModalityServicesIdsAsync(Guid modalityId);
    /// <summary>
    /// The returned list itself is declared nullable inside the result.
    /// </summary>
    Task<ResultDto<List<ModalityServiceDto>?>> GetRoomServicesAsync(Guid roomId);
    Task<ResultDto<List<Guid>>> GetModalityIdsByServiceIdsAsync(List<Guid> serviceIds);
    Task<ResultDto<List<Guid>>> GetModalityGroupIdsByServiceIdsAsync(List<Guid> serviceIds);
}
