/*
 * Currency args reuse the shared lookup create, update and filter args with no extra fields.
 */
using Melteria.Masterdata.Args.Shared;

namespace Melteria.Masterdata.Args.Currency;

public class CreateCurrencyArgs : CreateLookupArgs;

public class UpdateCurrencyArgs : UpdateLookupArgs;

public class CurrencyCreateFilteredQueryArgs : LookupCreateFilteredQueryArgs;
