/*
 * Service-type create, update and filtered-query arguments, reusing the shared lookup argument
 * types unchanged.
 */
using Melteria.Masterdata.Args.Shared;

namespace Melteria.Masterdata.Args.ServiceType;

public class CreateServiceTypeArgs : CreateLookupArgs;

public class UpdateServiceTypeArgs : UpdateLookupArgs;

public class ServiceTypeCreateFilteredQueryArgs : LookupCreateFilteredQueryArgs;
