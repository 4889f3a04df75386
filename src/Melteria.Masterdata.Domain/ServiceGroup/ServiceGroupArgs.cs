/*
 * Service group argument types reuse the shared lookup argument shapes unchanged and add no
 * members.
 */
using Melteria.Masterdata.Args.Shared;

namespace Melteria.Masterdata.Args.ServiceGroup;

public class CreateServiceGroupArgs : CreateLookupArgs;

public class UpdateServiceGroupArgs : UpdateLookupArgs;

public class ServiceGroupCreateFilteredQueryArgs : LookupCreateFilteredQueryArgs;
