/*
 * Category manager that adds nothing to the inherited LookupManager behaviour.
 */
using Volo.Abp.Domain.Repositories;

namespace Melteria.Masterdata.Category;

public class CategoryManager(IRepository<CategoryEntity, Guid> repository) : LookupManager<CategoryEntity>(repository);
