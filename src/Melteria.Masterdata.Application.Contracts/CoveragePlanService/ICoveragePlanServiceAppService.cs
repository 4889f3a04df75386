/*
 * Coverage-plan service contract: single and bulk create, update, sync-flag changes, deletion
 * scoped to a plan, paged and full listing, existence checks, and select or autocomplete lists.
 * Every method returns a ResultDto.
 */
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Melteria.Masterdata.CoveragePlanService;

public interface ICoveragePlanServiceAppService : IApplicationService
{
    Task<ResultDto<CoveragePlanServiceDto>> GetAsync(Guid id);
    Task<ResultDto<CoveragePlanServiceDto>> GetByServiceAndCoveragePlanIdAsync(Guid serviceId, Guid coveraegPlanId);
    Task<ResultDto<CoveragePlanServiceDto>> CreateAsync(CreateUpdateCoveragePlanServiceDto input);
    Task<ResultDto> CreateManyAsync(List<CreateUpdateCoveragePlanServiceDto> input);
    /// <summary>
    /// Applies enableSync to the whole list of ids in one call.
    /// </summary>
    Task<ResultDto> UpdateCoveragePlanSyncProperityAsync(List<Guid> ids, bool enableSync);
    Task<ResultDto<CoveragePlanServiceDto>> UpdateAsync(Guid id, CreateUpdateCoveragePlanServiceDto input);
    Task<ResultDto<CreateUpdateCoveragePlanServiceDto>> GetForUpdateAsync(Guid id);
    /// <summary>
    /// Takes the owning plan id alongside an array of row ids.
    /// </summary>
    Task<ResultDto> DeleteManyAsync(Guid coveragePlanId, Guid[] ids);
    Task<ResultDto<PagedResultDto<CoveragePlanServiceDto>>> GetListAsync(CoveragePlanServiceGetListDto input);
    Task<ResultDto<List<SelectTwoDto<Guid>>>> GetSelectListByCoveragePlanIdAsync(Guid coveragePlanId);
    /// <summary>
    /// Uses the same filter type as GetListAsync but returns a plain list instead of a paged
    /// result.
    /// </summary>
    Task<ResultDto<List<CoveragePlanServiceDto>>> GetAllAsync(CoveragePlanServiceGetListDto input);
    Task<ResultDto<bool>> IsServiceExistForCoveragePlanAsync(Guid coveragePlanId, Guid serviceId);
    Task<ResultDto<PagedResultSelectDto<SelectTwoDto<Guid>>>> GetNamesForAutoCompleteByCoveragePlanIdAsync(Guid coveragePlanId, string term);
}
