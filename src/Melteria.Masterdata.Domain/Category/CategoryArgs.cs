/*
 * Category create, update and filter inputs that reuse the lookup argument shapes unchanged.
 */
using Melteria.Masterdata.Args.Shared;

namespace Melteria.Masterdata.Args.Category;

public class CreateCategoryArgs : CreateLookupArgs;

public class UpdateCategoryArgs : UpdateLookupArgs;

public class CategoryCreateFilteredQueryArgs : LookupCreateFilteredQueryArgs;
