/*
 * Propagates a country's new name to the copies of that name held by states, cities and regions
 * when a country-updated local event arrives. Three independent steps run in order: states, then
 * cities, then regions. Each step fetches the affected entities by country id, skips the bulk
 * rename when there are none, and logs only when the rename succeeds. A failed rename is not acted
 * on, so the later steps still run. GetScopeInformation adds the tenant and country ids to the
 * base entries.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp.EventBus;
using Volo.Abp.Uow;
using Melteria.Masterdata.LocalEventArgs;
using Melteria.Masterdata.Region;
using Microsoft.Extensions.Logging;
using Melteria.Masterdata.State;

namespace Melteria.Masterdata.City;

public class CountryUpdatedLocalEventHandler:
    LocalEventHandlerBase<CountryUpdatedLocalEventHandler, CountryUpdatedLocalEto>
{
    private CityManager _cityManager => LazyServiceProvider.LazyGetRequiredService<CityManager>();
    private StateManager _stateManager => LazyServiceProvider.LazyGetRequiredService<StateManager>();
    private RegionManager _regionManager => LazyServiceProvider.LazyGetRequiredService<RegionManager>();
    
    public override async Task ProcessEventAsync(CountryUpdatedLocalEto eventData, string tenantName)
    {
        var statesEntities = (await _stateManager.GetAllByCountryIdAsync(eventData.CountryId)).ValueOrDefault;
        if (statesEntities.Any())
        {
            var updateResult = await _stateManager.UpdateStatesCountryNameAsync(eventData.CountryId, eventData.CountryName);
            if (updateResult.IsSuccess)
            {
                Logger.LogInformation("States Country Name Updated Successfully, Service : {service}, Method : {method}" 
                    ,
                    nameof(CountryUpdatedLocalEventHandler), 
                    nameof(CountryUpdatedLocalEventHandler.HandleEventAsync));
            }
        }
        
        // Cities keep their own copy of the country name, separate from the state's copy, so they
        // need a rename of their own.
        var citiesEntities = (await _cityManager.GetAllByCountryIdAsync(eventData.CountryId)).ValueOrDefault;
        if (citiesEntities.Any())
        {
            var updateResult = await _cityManager.UpdateCitiesCountryNameAsync(eventData.CountryId, eventData.CountryName);
            if (updateResult.IsSuccess)
            {
                Logger.LogInformation("Cities Country Name Updated Successfully, Service : {service}, Method : {method}" 
                    ,
                    nameof(CountryUpdatedLocalEventHandler), 
                    nameof(CountryUpdatedLocalEventHandler.HandleEventAsync));
            }
        }
        
        // Regions also carry a country name copy. The same check-then-rename pattern applies to
        // them.
        var regionsEntities = (await _regionManager.GetAllByCountryIdAsync(eventData.CountryId)).ValueOrDefault;
        if (regionsEntities.Any())
        {
            var updateResult = await _regionManager.UpdateRegionsCountryNameAsync(eventData.CountryId,
                eventData.CountryName);
            if (updateResult.IsSuccess)
            {
                Logger.LogInformation("Regions Country Name Updated Successfully, Service : {service}, Method : {method}"
                    ,
                    nameof(CountryUpdatedLocalEventHandler),
                    nameof(CountryUpdatedLocalEventHandler.HandleEventAsync));
            }
        }
    }
    
    protected override Dictionary<string, string> GetScopeInformation(CountryUpdatedLocalEto eventData)
    {
        var information = base.GetScopeInformation(eventData);
        information.Add("TenantId", eventData.TenantId.ToString());
        information.Add("CountryId", eventData.CountryId.ToString());
        return information;
    }
}
