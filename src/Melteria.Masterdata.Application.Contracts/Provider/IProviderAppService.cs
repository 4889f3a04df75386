/*
 * Provider service contract covering CRUD, activation toggling and audit log paging. It also
 * offers autocomplete and dropdown lookups, documents, and the provider-specific extra input
 * fields with their dropdown options.
 */
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Melteria.Masterdata.Provider;

public interface IProviderAppService : IApplicationService
{
    Task<ResultDto<ProviderDto>> CreateAsync(CreateProviderDto input);
    Task<ResultDto<ProviderDto>> GetAsync(Guid id);
    Task<ResultDto<PagedResultDto<ProviderDto>>> GetListAsync(ProviderGetListDto input);
    /// <summary>
    /// Returns a PagedResultSelectDto, whose TotalCount can be set apart from the number of
    /// Results.
    /// </summary>
    Task<ResultDto<PagedResultSelectDto<SelectTwoDto<Guid>>>> GetProviderNamesForAutoCompleteAsync(string term);
    Task<ResultDto<PagedResultSelectDto<SelectTwoDto<Guid>>>> GetProviderNamesByServiceIdAsync(Guid serviceId);
    Task<ResultDto<UpdateProviderDto>> GetProviderForUpdateAsync(Guid id);
    Task<ResultDto<ProviderDto>> UpdateAsync(Guid id, UpdateProviderDto input);
    /// <summary>
    /// Returns no ResultDto, so callers get no success flag or error list from it.
    /// </summary>
    Task DeleteAsync(Guid id);
    Task<ResultDto<ProviderDto>> ActivateProviderAsync(Guid id);
    Task<ResultDto<ProviderDto>> DeactivateProviderAsync(Guid id);
    Task<ResultDto<PagedResultDto<ProviderLogDto>>> GetProviderLogsListAsync(ProviderLogsGetListDto input);
    Task<ResultDto<List<SelectTwoDto<Guid>>>> GetProvidersSelectTwoListAsync();
    Task<ResultDto<ProviderDocumentsDto>> GetDocumentsByProviderIdAsync(Guid id);
    Task<ResultDto<List<ProviderExtraInputDto>>> GetExtraInputsByProviderIdAsync(Guid id);
    Task<ResultDto<List<ProviderExtraInputDto>>> GetExtraInputsByProviderIdsAsync(List<Guid> ids);
    /// <summary>
    /// Extra inputs are keyed by long ids rather than Guids, and these two lookups return bare
    /// lists without a ResultDto.
    /// </summary>
    Task<List<SelectTwoDto<long>>> GetProviderExtraInputsSelectTwoListByProviderIdAsync(Guid id);
    Task<List<SelectTwoDto<long>>> GetExtraInputDDLOptionsSelectTwoListByExtraInputIdAsync(long id);
    Task<SelectTwoDto<Guid>> GetReferringPhysicianProviderAsync();
}
