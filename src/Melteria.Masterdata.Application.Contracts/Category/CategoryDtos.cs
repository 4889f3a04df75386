/*
 * Category lookup contract: a read record plus the shared lookup input and filter.
 */
namespace Melteria.Masterdata.Category;

public record CategoryDto(Guid Id, string Code, string Name, string SecondaryLanguageName, string Description, bool IsActive);

public class CreateUpdateCategoryDto : CreateUpdateLookupDto;

public class CategoryGetListDto : LookupGetListDto;
