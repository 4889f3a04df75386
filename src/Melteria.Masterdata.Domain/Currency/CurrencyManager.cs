/*
 * Saves currency edits through the lookup manager. It first publishes CurrencyUpdatedLocalEto with
 * the new code and name when either differs from the stored value. The comparison reads the stored
 * values, so it runs before the base update is applied.
 */
using FluentResults;
using Melteria.Masterdata.Args.Shared;
using Melteria.Masterdata.LocalEventArgs;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Local;
using Volo.Abp.MultiTenancy;

namespace Melteria.Masterdata.Currency;

public class CurrencyManager(IRepository<CurrencyEntity, Guid> repository, ILocalEventBus localEventBus, ICurrentTenant currentTenant)
    : LookupManager<CurrencyEntity>(repository)
{
    public override async Task<Result<CurrencyEntity>> UpdateAsync(CurrencyEntity currency, UpdateLookupArgs args)
    {
        if (currency.Code != args.Code || currency.Name != args.Name)
        {
            await localEventBus.PublishAsync(new CurrencyUpdatedLocalEto(currency.Id, args.Code, args.Name, currentTenant.Id));
        }
        return await base.UpdateAsync(currency, args);
    }
}
