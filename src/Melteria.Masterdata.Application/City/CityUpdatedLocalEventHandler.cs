/*
 * Handles a city-updated local event by copying the new city name onto every region linked to that
 * city, through RegionManager. GetScopeInformation extends the base class's scope entries with the
 * tenant and city ids.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp.EventBus;
using Volo.Abp.Uow;
using Melteria.Masterdata.LocalEventArgs;
using Microsoft.Extensions.Logging;
using Melteria.Masterdata.Region;

namespace Melteria.Masterdata.City;

public class CityUpdatedLocalEventHandler:
    LocalEventHandlerBase<CityUpdatedLocalEventHandler, CityUpdatedLocalEto>
{
    private RegionManager _regionManager => LazyServiceProvider.LazyGetRequiredService<RegionManager>();
    
    public override async Task ProcessEventAsync(CityUpdatedLocalEto eventData, string tenantName)
    {
        var regionsEntities = (await _regionManager.GetAllByCityIdAsync(eventData.CityId)).ValueOrDefault;
        // The bulk rename is skipped when no region references the city.
        if (regionsEntities.Any())
        {
            var updateResult = await _regionManager.UpdateRegionsCityNameAsync(eventData.CityId, eventData.CityName);
            if (updateResult.IsSuccess)
            {
                // Only success is logged. A failed rename ends the handler without a log entry or
                // an exception.
                Logger.LogInformation("Regions City Name Updated Successfully, Service : {service}, Method : {method}" 
                    ,
                    nameof(CityUpdatedLocalEventHandler), 
                    nameof(CityUpdatedLocalEventHandler.HandleEventAsync));
            }
        }
    }
    
    protected override Dictionary<string, string> GetScopeInformation(CityUpdatedLocalEto eventData)
    {
        var information = base.GetScopeInformation(eventData);
        // The entries are added to the dictionary that the base class returns, alongside the
        // entries it already holds.
        information.Add("TenantId", eventData.TenantId.ToString());
        information.Add("CityId", eventData.CityId.ToString());
        return information;
    }
}
