/*
 * Identity type args reuse the shared lookup create, update and filter args with no extra fields.
 */
using Melteria.Masterdata.Args.Shared;

namespace Melteria.Masterdata.Args.IdentityType;

public class CreateIdentityTypeArgs : CreateLookupArgs;

public class UpdateIdentityTypeArgs : UpdateLookupArgs;

public class IdentityTypeCreateFilteredQueryArgs : LookupCreateFilteredQueryArgs;
