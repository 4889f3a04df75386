/*
 * Extension methods that copy fields between the category entity, its DTOs and the manager's
 * argument objects for the application service.
 */
using Melteria.Masterdata.Args.Category;

namespace Melteria.Masterdata.Category;

public static class CategoryMapper
{
    public static CategoryDto ToCategoryDto(this CategoryEntity source)
    {
        // The arguments are positional, so their order must match the CategoryDto constructor.
        return new CategoryDto(
               source.Id,
               source.Code,
               source.Name,
               source.SecondaryLanguageName,
               source.Description,
               source.IsActive);
    }

    public static CategoryCreateFilteredQueryArgs ToCategoryCreateFilteredQueryArgs(this CategoryGetListDto source)
    {
        // Only filter fields are copied, while sorting and paging stay on the DTO and are applied
        // by the service.
        return new()
        {
            Code = source.Code,
            Name = source.Name,
            SecondaryLanguageName = source.SecondaryLanguageName,
            Description = source.Description,
            IsActive = source.IsActive,
        };
    }

    public static UpdateCategoryArgs ToUpdateCategoryArgs(this CreateUpdateCategoryDto source)
    {
        return new()
        {
            Code = source.Code,
            Name = source.Name,
            SecondaryLanguageName = source.SecondaryLanguageName,
            Description = source.Description,
            IsActive = source.IsActive,
        };
    }
}
