/*
 * Generic CRUD contract that wraps every result in ResultDto; the type parameters choose the read,
 * list-filter and write DTOs.
 */
using Melteria.Shared.Common;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Melteria.Masterdata;

public interface IMasterdataAppService<TDto, TGetListDto, TCreateUpdateDto> : IApplicationService
{
    Task<ResultDto<TDto>> GetAsync(Guid id);
    Task<ResultDto<PagedResultDto<TDto>>> GetListAsync(TGetListDto input);
    Task<ResultDto<TDto>> CreateAsync(TCreateUpdateDto input);
    Task<ResultDto<TDto>> UpdateAsync(Guid id, TCreateUpdateDto input);
    Task<ResultDto> DeleteAsync(Guid id);
}
