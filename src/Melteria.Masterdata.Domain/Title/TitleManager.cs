/*
 * Filters titles by name and renames them, publishing a local event when the name changes.
 */
using FluentResults;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Local;
using Volo.Abp.MultiTenancy;

namespace Melteria.Masterdata.Title;

public class TitleManager(IRepository<TitleEntity, Guid> repository, ILocalEventBus localEventBus, ICurrentTenant currentTenant)
    : MasterdataManager<TitleEntity>(repository)
{
    public async Task<Result<IQueryable<TitleEntity>>> CreateFilteredQuery(string name)
        => Result.Ok((await Repository.GetQueryableAsync()).WhereIf(!string.IsNullOrWhiteSpace(name), t => t.Name.Contains(name)));

    public async Task<Result<TitleEntity>> UpdateAsync(TitleEntity title, string name)
    {
        // Checked against the old name before SetName, so the event fires only on a change, while
        // the save happens either way.
        if (title.Name != name)
        {
            await localEventBus.PublishAsync(new TitleUpdatedLocalEto(title.Id, name, currentTenant.Id));
        }
        title.SetName(name);
        return Result.Ok(await Repository.UpdateAsync(title));
    }
}
