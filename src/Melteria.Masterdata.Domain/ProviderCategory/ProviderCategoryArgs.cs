/*
 * Provider-category create, update and filtered-query arguments, reusing the shared lookup
 * argument types unchanged.
 */
using Melteria.Masterdata.Args.Shared;

namespace Melteria.Masterdata.Args.ProviderCategory;

public class CreateProviderCategoryArgs : CreateLookupArgs;

public class UpdateProviderCategoryArgs : UpdateLookupArgs;

public class ProviderCategoryCreateFilteredQueryArgs : LookupCreateFilteredQueryArgs;
