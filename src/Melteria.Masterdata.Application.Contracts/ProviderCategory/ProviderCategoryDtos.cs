/*
 * Provider categories reuse the shared lookup create and filter shapes. Their service adds a
 * dropdown list to the standard masterdata CRUD contract.
 */
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;

namespace Melteria.Masterdata.ProviderCategory;

public record ProviderCategoryDto(Guid Id, string Code, string Name, string SecondaryLanguageName, string Description, bool IsActive);

public class CreateUpdateProviderCategoryDto : CreateUpdateLookupDto;

public class ProviderCategoryGetListDto : LookupGetListDto;

public interface IProviderCategoryAppService : IMasterdataAppService<ProviderCategoryDto, ProviderCategoryGetListDto, CreateUpdateProviderCategoryDto>
{
    Task<ResultDto<List<SelectTwoDto<Guid>>>> GetProviderCategoriesSelectTwoListAsync();
}
