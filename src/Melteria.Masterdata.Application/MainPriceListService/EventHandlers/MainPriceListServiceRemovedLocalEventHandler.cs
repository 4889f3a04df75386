using Melteria.Masterdata.CoveragePlanService;
using Melteria.Masterdata.LocalEventArgs.MainPriceListService;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus;
using Volo.Abp.Uow;

namespace Melteria.Masterdata.MainPriceListService.EventHandlers
{
    /// <summary>
    /// Handles a service being removed from a main price list. It deletes the coverage plan price
    /// list services keyed by the list id and the service id.
    /// </summary>
    public class MainPriceListServiceRemovedLocalEventHandler : LocalEventHandlerBase<MainPriceListServiceRemovedLocalEventHandler, MainPriceListServiceRemovedLocalEto>
    {
        private CoveragePlanServiceManager _coveragePlanServiceManager => LazyServiceProvider.LazyGetRequiredService<CoveragePlanServiceManager>();

        /// <summary>
        /// The delete runs inside one ABP unit of work.
        /// </summary>
        [UnitOfWork]
        public override async Task ProcessEventAsync(MainPriceListServiceRemovedLocalEto eventData, string tenantName)
        {
            //Handle the event
            var result = await _coveragePlanServiceManager.DeleteCoveragePlanPriceListServiceAsync(eventData.MainPriceListId, eventData.ServiceId);
            // Only a successful delete is logged. A failed result produces neither a log entry nor
            // an exception.
            if (result.IsSuccess)
            {
                Logger.LogInformation("Coverage Plan Price List Service Deleted {service}", nameof(MainPriceListServiceRemovedLocalEventHandler));
            }


        }

        /// <summary>
        /// Defines the initial scope information, If <see cref="LocalEventHandlerBase{TEventHandler,TEvent}.Logger"/> is provided to the event data.
        /// </summary>
        /// <param name="eventData"></param>
        /// <returns>Dictionary that contains the key-value pairs representing the scopes to be defined</returns>
        /// <example>
        /// <code>
        ///     Inside the method you can write your own contextual code as follows:
        ///         protected override Dictionary<string, string> GetScopeInformation(
        ///         MainPriceListServiceRemovedLocalEto eventData)
        ///         {
        ///             var dictionary = base.GetScopeInformation(eventData);
        ///             {
        ///                 dictionary.Add("contextId", eventData.Id);
        ///             }
        ///             return dictionary;
        ///         }
        ///
        ///
        ///
        /// </code>
        /// </example>
        protected override Dictionary<string, string> GetScopeInformation(MainPriceListServiceRemovedLocalEto eventData)
        {
            var dictionary = base.GetScopeInformation(eventData);
            // Dictionary.Add throws ArgumentException if the base scope already holds either key.
            dictionary.Add("TenantId", eventData.TenantId.ToString());
            dictionary.Add("MainPriceListId", eventData.MainPriceListId.ToString());
            return dictionary;
        }
    }
}
