/*
 * Classification create, update and filter inputs that reuse the lookup argument shapes unchanged.
 */
using Melteria.Masterdata.Args.Shared;

namespace Melteria.Masterdata.Args.Classification;

public class CreateClassificationArgs : CreateLookupArgs;

public class UpdateClassificationArgs : UpdateLookupArgs;

public class ClassificationCreateFilteredQueryArgs : LookupCreateFilteredQueryArgs;
