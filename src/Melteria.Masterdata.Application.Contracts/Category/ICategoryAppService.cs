using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Melteria.Masterdata.Category;

public interface ICategoryAppService : IApplicationService
{
    Task<ResultDto<CategoryDto>> GetAsync(Guid id);
    Task<ResultDto<PagedResultDto<CategoryDto>>> GetListAsync(CategoryGetListDto input);
    Task<ResultDto<List<SelectTwoDto<Guid>>>> GetCategoriesSelectTwoListAsync();
    Task<ResultDto<CategoryDto>> CreateAsync(CreateUpdateCategoryDto input);
    Task<ResultDto<CategoryDto>> UpdateAsync(Guid id, CreateUpdateCategoryDto input);
    Task<ResultDto> DeleteAsync(Guid id);
}
