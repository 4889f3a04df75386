/*
 * Queries and renames states, announces renames through a local event, and rewrites the country
 * name copied into the states of one country.
 */
using FluentResults;
using Melteria.Masterdata.LocalEventArgs;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Local;
using Volo.Abp.MultiTenancy;

namespace Melteria.Masterdata.State;

public class StateManager(IRepository<StateEntity, Guid> repository, ILocalEventBus localEventBus, ICurrentTenant currentTenant)
    : MasterdataManager<StateEntity>(repository)
{
    /// <summary>
    /// A null countryId or blank stateName leaves that filter off; stateName is a substring match.
    /// </summary>
    public async Task<Result<IQueryable<StateEntity>>> GetQueryableByCountryIdAsync(Guid? countryId, string stateName)
        => Result.Ok((await Repository.GetQueryableAsync())
            .WhereIf(countryId.HasValue, s => s.Country.CountryId == countryId)
            .WhereIf(!string.IsNullOrWhiteSpace(stateName), s => s.StateName.Contains(stateName)));

    public async Task<Result<StateEntity>> UpdateAsync(StateEntity state, string stateName)
    {
        // Compared before SetStateName so the event fires only on a real change. Renaming "Alpha"
        // to "Alpha" publishes nothing but still saves.
        if (state.StateName != stateName)
        {
            await localEventBus.PublishAsync(new StateUpdatedLocalEto(state.Id, stateName, currentTenant.Id));
        }
        state.SetStateName(stateName);
        return Result.Ok(await Repository.UpdateAsync(state));
    }

    public Task<Result<List<StateEntity>>> GetAllByCountryIdAsync(Guid countryId) => GetAllAsync(s => s.Country.CountryId == countryId);

    /// <summary>
    /// Updates every state of the given country.
    /// </summary>
    public Task<Result> UpdateStatesCountryNameAsync(Guid countryId, string countryName)
        => UpdateAllAsync(s => s.Country.CountryId == countryId, s => s.SetCountryName(countryName));
}
