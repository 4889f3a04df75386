/*
 * Service catalogue contract: CRUD wrapped in ResultDto, export of a filtered list and bulk
 * upload. It also offers dropdown and autocomplete lookups, preparations for several services, and
 * the additional services one service requires.
 */
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Content;

namespace Melteria.Masterdata.Service;

public interface IServiceServiceAppService : IApplicationService
{
    Task<ResultDto<ServiceDto>> GetAsync(Guid id);
    /// <summary>
    /// Returns only ids, and names come from other lookups such as GetServicesSelectTwoListAsync.
    /// </summary>
    Task<ResultDto<List<Guid>>> GetAdditionalRequiredServicesAsync(Guid id);
    Task<ResultDto<List<ServicePreparationDto>>> GetPreparationsByServiceIdsAsync(List<Guid> serviceIds);
    Task<ResultDto<PagedResultDto<ServiceDto>>> GetListAsync(ServiceGetListDto input);
    Task<ResultDto<List<SelectTwoDto<Guid>>>> GetServicesSelectTwoListAsync();
    /// <summary>
    /// Autocomplete by search term, returned as a paged selection.
    /// </summary>
    Task<ResultDto<PagedResultSelectDto<SelectTwoDto<Guid>>>> GetServicesForAutoCompleteAsync(string term);
    Task<ResultDto<List<SelectTwoDto<Guid>>>> GetServiceWithNoChildrenAsync();
    Task<ResultDto<ServiceDto>> CreateAsync(CreateUpdateServiceDto input);
    Task<ResultDto<ServiceDto>> UpdateAsync(Guid id, CreateUpdateServiceDto input);
    Task<ResultDto> DeleteAsync(Guid id);
    Task<IRemoteStreamContent> ExportAsync(ServiceGetListDto input);
    Task<ResultDto> UploadAsync(IRemoteStreamContent excelSheet);
}
