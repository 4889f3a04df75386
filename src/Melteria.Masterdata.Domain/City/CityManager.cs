/*
 * Manages cities: filtering, renaming with an in-process notification, and rewriting the state and
 * country names copied into each city through the inherited UpdateAllAsync.
 */
using FluentResults;
using Melteria.Masterdata.LocalEventArgs;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Local;
using Volo.Abp.MultiTenancy;

namespace Melteria.Masterdata.City;

public class CityManager(IRepository<CityEntity, Guid> repository, ILocalEventBus localEventBus, ICurrentTenant currentTenant)
    : MasterdataManager<CityEntity>(repository)
{
    /// <summary>
    /// A null stateId and a blank name each skip their filter, so passing neither returns every
    /// city.
    /// </summary>
    public async Task<Result<IQueryable<CityEntity>>> GetQueryableByStateIdAsync(Guid? stateId, string cityName = null)
        => Result.Ok((await Repository.GetQueryableAsync())
            .WhereIf(stateId.HasValue, c => c.State.StateId == stateId)
            .WhereIf(!string.IsNullOrWhiteSpace(cityName), c => c.CityName.Contains(cityName)));

    /// <summary>
    /// Compares names before SetCityName, since afterwards they would always match; the message
    /// goes out only on a real change and before the save. Example: renaming "Rome" to "Rome"
    /// publishes nothing but still saves.
    /// </summary>
    public async Task<Result<CityEntity>> UpdateAsync(CityEntity city, string cityName)
    {
        if (city.CityName != cityName)
        {
            await localEventBus.PublishAsync(new CityUpdatedLocalEto(city.Id, cityName, currentTenant.Id));
        }
        city.SetCityName(cityName);
        return Result.Ok(await Repository.UpdateAsync(city));
    }

    public Task<Result<List<CityEntity>>> GetAllByStateIdAsync(Guid stateId) => GetAllAsync(c => c.State.StateId == stateId);

    /// <summary>
    /// Rewrites the stored state name in every city of that state while keeping the ids; the
    /// country variant below works the same way.
    /// </summary>
    public Task<Result> UpdateCitiesStateNameAsync(Guid stateId, string stateName)
        => UpdateAllAsync(c => c.State.StateId == stateId, c => c.SetStateName(stateName));

    public Task<Result<List<CityEntity>>> GetAllByCountryIdAsync(Guid countryId) => GetAllAsync(c => c.Country.CountryId == countryId);

    public Task<Result> UpdateCitiesCountryNameAsync(Guid countryId, string countryName)
        => UpdateAllAsync(c => c.Country.CountryId == countryId, c => c.SetCountryName(countryName));
}
