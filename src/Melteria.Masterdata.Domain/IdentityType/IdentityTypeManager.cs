/*
 * Manages identity types with the generic lookup manager, adding nothing.
 */
using Volo.Abp.Domain.Repositories;

namespace Melteria.Masterdata.IdentityType;

public class IdentityTypeManager(IRepository<IdentityTypeEntity, Guid> repository) : LookupManager<IdentityTypeEntity>(repository);
