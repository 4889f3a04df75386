/*
 * Handles the local event raised when a state is updated by copying the new state name into the
 * cities and regions stored under that state. Cities are processed before regions. Each group is
 * updated only if its manager returns at least one record for the state id. Only successful
 * updates are logged. GetScopeInformation adds the tenant and state ids to the base logging scope.
 */
using FluentResults;
using Melteria.Masterdata.City;
using Melteria.Masterdata.LocalEventArgs;
using Melteria.Masterdata.Region;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using Volo.Abp.EventBus;

namespace Melteria.Masterdata.State;

public class StateUpdatedLocalEventHandler : LocalEventHandlerBase<StateUpdatedLocalEventHandler, StateUpdatedLocalEto>
{
    private CityManager _cityManager => LazyServiceProvider.LazyGetRequiredService<CityManager>();

    private RegionManager _regionManager => LazyServiceProvider.LazyGetRequiredService<RegionManager>();

    public override async Task ProcessEventAsync(StateUpdatedLocalEto eventData, string tenantName)
    {
        // This lookup only decides whether an update is needed. The update itself is done by state
        // id rather than over the returned list.
        var cities = (await _cityManager.GetAllByStateIdAsync(eventData.StateId)).ValueOrDefault;

        if (cities.Any())
        {
            var updatedCities = (await _cityManager.UpdateCitiesStateNameAsync(eventData.StateId, eventData.StateName)).IsSuccess;

            if (updatedCities)
            {
                Logger.LogInformation("Cities State Name Updated Successfully, Service : {service}, Method : {method}", nameof(StateUpdatedLocalEventHandler), nameof(HandleEventAsync));
            }
        }

        var regions = (await _regionManager.GetAllByStateIdAsync(eventData.StateId)).ValueOrDefault;
        if (regions.Any())
        {
            var updatedRegions = (await _regionManager.UpdateRegionsStateNameAsync(eventData.StateId, eventData.StateName)).IsSuccess;
            if (updatedRegions)
            {
                Logger.LogInformation("Regions State Name Updated Successfully, Service : {service}, Method : {method}", nameof(CityUpdatedLocalEventHandler), nameof(HandleEventAsync));
            }
        }
    }

    protected override Dictionary<string, string> GetScopeInformation(StateUpdatedLocalEto eventData)
    {
        var scopeInformation = base.GetScopeInformation(eventData);

        // Dictionary.Add throws if the base scope already contains a TenantId or StateId key.
        scopeInformation.Add("TenantId", eventData.TenantId.ToString());
        scopeInformation.Add("StateId", eventData.StateId.ToString());

        return scopeInformation;
    }
}
