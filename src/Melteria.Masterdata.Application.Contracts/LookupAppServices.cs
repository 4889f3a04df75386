/*
 * Generic CRUD contract that returns bare DTOs. Its two input type parameters are contravariant,
 * so a service that takes a base input also fits where a derived input is expected.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Melteria.Masterdata;

public interface ILookupAppService<TDto, in TGetListInput, in TCreateUpdateInput> : IApplicationService
{
    Task<TDto> GetAsync(Guid id);
    Task<PagedResultDto<TDto>> GetListAsync(TGetListInput input);
    Task<TDto> CreateAsync(TCreateUpdateInput input);
    Task<TDto> UpdateAsync(Guid id, TCreateUpdateInput input);
    Task DeleteAsync(Guid id);
}
