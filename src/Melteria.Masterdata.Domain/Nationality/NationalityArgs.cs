/*
 * Nationality args reuse the shared lookup create, update and filter shapes without adding any
 * member.
 */
using Melteria.Masterdata.Args.Shared;

namespace Melteria.Masterdata.Args.Nationality;

public class CreateNationalityArgs : CreateLookupArgs;

public class UpdateNationalityArgs : UpdateLookupArgs;

public class NationalityCreateFilteredQueryArgs : LookupCreateFilteredQueryArgs;
