/*
 * Filters countries by name and renames them, publishing an in-process message when a name really
 * changes.
 */
using FluentResults;
using Melteria.Masterdata.LocalEventArgs;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Local;
using Volo.Abp.MultiTenancy;

namespace Melteria.Masterdata.Country;

public class CountryManager(IRepository<CountryEntity, Guid> repository, ILocalEventBus localEventBus, ICurrentTenant currentTenant)
    : MasterdataManager<CountryEntity>(repository)
{
    /// <summary>
    /// A blank name returns every country; otherwise names containing the text match.
    /// </summary>
    public async Task<Result<IQueryable<CountryEntity>>> CreateFilteredQuery(string countryName)
        => Result.Ok((await Repository.GetQueryableAsync()).WhereIf(!string.IsNullOrWhiteSpace(countryName), c => c.CountryName.Contains(countryName)));

    /// <summary>
    /// The old name is compared before it is overwritten, so the message goes out only on an actual
    /// change; the save runs either way.
    /// </summary>
    public async Task<Result<CountryEntity>> UpdateAsync(CountryEntity country, string countryName)
    {
        if (country.CountryName != countryName)
        {
            await localEventBus.PublishAsync(new CountryUpdatedLocalEto(country.Id, countryName, currentTenant.Id));
        }
        country.SetCountryName(countryName);
        return Result.Ok(await Repository.UpdateAsync(country));
    }
}
