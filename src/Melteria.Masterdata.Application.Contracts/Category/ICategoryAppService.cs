/*
 * Category service: the generic masterdata CRUD plus one wrapped select-list query.
 */
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;

namespace Melteria.Masterdata.Category;

public interface ICategoryAppService : IMasterdataAppService<CategoryDto, CategoryGetListDto, CreateUpdateCategoryDto>
{
    Task<ResultDto<List<SelectTwoDto<Guid>>>> GetCategoriesSelectTwoListAsync();
}
