using Melteria.Shared.Common;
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

public interface IResultLookupAppService<TDto, in TGetListInput, in TCreateUpdateInput> : IApplicationService
{
    Task<ResultDto<TDto>> GetAsync(Guid id);
    Task<ResultDto<PagedResultDto<TDto>>> GetListAsync(TGetListInput input);
    Task<ResultDto<TDto>> CreateAsync(TCreateUpdateInput input);
    Task<ResultDto<TDto>> UpdateAsync(Guid id, TCreateUpdateInput input);
    Task<ResultDto> DeleteAsync(Guid id);
}

public class CreateUpdateCodeNameDto
{
    public string Code { get; set; }
    public string Name { get; set; }
    public string SecondaryLanguageName { get; set; }
    public string Description { get; set; }
    public bool IsActive { get; set; }
}

public class CodeNameGetListDto : PagedAndSortedResultRequestDto
{
    public string Code { get; set; }
    public string Name { get; set; }
    public string SecondaryLanguageName { get; set; }
    public string Description { get; set; }
    public bool? IsActive { get; set; }
}
