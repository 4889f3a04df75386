/*
 * Nationality management is the generic lookup manager with no additions.
 */
using Volo.Abp.Domain.Repositories;

namespace Melteria.Masterdata.Nationality;

public class NationalityManager(IRepository<NationalityEntity, Guid> repository) : LookupManager<NationalityEntity>(repository);
