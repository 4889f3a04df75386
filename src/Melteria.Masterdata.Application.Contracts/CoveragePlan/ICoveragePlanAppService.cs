/*
 * Coverage-plan service contract. It builds directly on IApplicationService and has its own create
 * and update DTO types. Beyond CRUD and a change log, it covers activation, stream export and
 * upload through IRemoteStreamContent, document and branch lookups, and many selection queries
 * keyed by provider, service, category or search term. Results come wrapped in ResultDto, except
 * the export stream.
 */
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Content;

namespace Melteria.Masterdata.CoveragePlan;

public interface ICoveragePlanAppService : IApplicationService
{
    Task<ResultDto<CoveragePlanDto>> GetAsync(Guid id);
    /// <summary>
    /// Returns the same type that UpdateAsync accepts, so the result can be edited and sent back.
    /// </summary>
    Task<ResultDto<UpdateCoveragePlanDto>> GetForUpdateAsync(Guid id);
    Task<ResultDto<PagedResultDto<CoveragePlanDto>>> GetListAsync(CoveragePlanGetListDto input);
    Task<ResultDto<PagedResultDto<CoveragePlanLogDto>>> GetCoveragePlanLogListAsync(CoveragePlanLogGetListDto input);
    Task<ResultDto<CoveragePlanDto>> CreateAsync(CreateCoveragePlanDto input);
    Task<ResultDto<CoveragePlanDto>> UpdateAsync(Guid id, UpdateCoveragePlanDto input);
    Task<ResultDto> DeleteAsync(Guid id);
    Task<ResultDto> DeleteManyAsync(List<Guid> ids);
    /// <summary>
    /// The target state is passed in as isActive.
    /// </summary>
    Task<ResultDto<CoveragePlanDto>> ToggleCoveragePlanActivationAsync(Guid id, bool isActive);
    /// <summary>
    /// Returns a raw stream with no ResultDto wrapper, unlike the rest of this contract.
    /// </summary>
    Task<IRemoteStreamContent> ExportCoveragePlanAsync(Guid id);
    Task<ResultDto> UploadAsync(IRemoteStreamContent excelSheet);
    Task<ResultDto<List<CoveragePlanDocumentViewDto>>> GetDocumentsAsync(List<Guid> ids);
    Task<ResultDto<List<CoveragePlanDocumentViewDto>>> GetCoveragePlanDocumentListAsync(List<Guid> ids);
    Task<ResultDto<List<CoveragePlanBranchDto>>> GetCoveragePlanBranchesAsync(Guid coveragePlanId);
    Task<ResultDto<PagedResultSelectDto<SelectTwoDto<Guid>>>> GetCoveragePlanNamesByServiceIdAsync(Guid providerId, Guid serviceId);
    Task<ResultDto<PagedResultSelectDto<SelectTwoDto<Guid>>>> GetProviderCoveragePlanNamesForAutoCompleteAsync(Guid providerId, string term);
    Task<ResultDto<List<SelectTwoDto<Guid>>>> GetProviderCoveragePlansSelectTwoListAsync(Guid providerId);
    /// <summary>
    /// Nullable result, so callers must handle a provider with no default plan.
    /// </summary>
    Task<ResultDto<Guid?>> GetProviderDefaultCoveragePlanAsync(Guid providerId);
    /// <summary>
    /// This query and the next, both keyed by provider category, return CoveragePlanValueObjectDto
    /// rows instead of SelectTwoDto.
    /// </summary>
    Task<ResultDto<PagedResultSelectDto<CoveragePlanValueObjectDto>>> GetCoveragePlanNamesByProviderCategoryIdAsync(Guid providerCategoryId);
    Task<ResultDto<PagedResultSelectDto<CoveragePlanValueObjectDto>>> GetSelectTwoListByProviderCategoryAsync(Guid providerCategoryId);
    Task<ResultDto<PagedResultSelectDto<SelectTwoDto<Guid>>>> GetSelectTwoListByProviderAndServiceAsync(Guid providerId, Guid serviceId);
    Task<ResultDto<PagedResultSelectDto<SelectTwoDto<Guid>>>> GetCoveragePlanSelectTwoByTermAsync(string term);
    /// <summary>
    /// Takes provider, term and service together; its parameter order differs from the
    /// provider-and-service overload above.
    /// </summary>
    Task<ResultDto<PagedResultSelectDto<SelectTwoDto<Guid>>>> GetCoveragePlanSelectTwoByTermAndServiceAsync(Guid providerId, string term, Guid serviceId);
    Task<ResultDto<PagedResultSelectDto<SelectTwoDto<Guid>>>> SearchByProviderIdAodSelectTwoAsync(Guid providerId, string term);
    Task<ResultDto<List<SelectTwoDto<Guid>>>> SearchByProviderIdAodAndActiveAsync(Guid providerId);
    Task<ResultDto<PagedResultSelectDto<SelectTwoDto<Guid>>>> GetActiveCoveragePlansSelectList(Guid providerId, string term);
}
