/*
 * Category lookup entity, built only through the shared LookupEntity factory via Create.
 */
using Melteria.Masterdata.Args.Category;

namespace Melteria.Masterdata.Category;

public class CategoryEntity : LookupEntity
{
    private CategoryEntity()
    {
    }

    public static CategoryEntity Create(CreateCategoryArgs args) => Create(new CategoryEntity(), args);
}
