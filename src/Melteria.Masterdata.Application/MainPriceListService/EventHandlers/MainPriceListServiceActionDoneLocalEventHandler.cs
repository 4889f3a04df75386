/*
 * Records an audit log entry on a main price list whenever a local event reports an action on it.
 * The handler loads the price list through MainPriceListManager and builds a localized description
 * of the action. It then packs the event's old and updated price and deposit figures, together
 * with the list's code and name, into a MainPriceListLogValueObject. The same manager attaches
 * that log to the list. A failure to attach is logged as critical and not thrown, so the event
 * counts as handled either way.
 */
using FluentResults;
using Melteria.Masterdata.Enums;
using Melteria.Masterdata.Localization;
using Melteria.Masterdata.LocalEventArgs.MainPriceListService;
using Melteria.Masterdata.MainPriceList;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus;

namespace Melteria.Masterdata.MainPriceListService.EventHandlers
{
    public class MainPriceListServiceActionDoneLocalEventHandler : LocalEventHandlerBase<MainPriceListServiceActionDoneLocalEventHandler, MainPriceListServiceActionDoneEto>
    {
        /// <summary>
        /// Both services are resolved through ABP's lazy service provider on first access, and the
        /// required-service lookup throws if no implementation is registered.
        /// </summary>
        private IStringLocalizer<MasterdataResource> _localizer => LazyServiceProvider.LazyGetRequiredService<IStringLocalizer<MasterdataResource>>();
        private MainPriceListManager _mainPriceListManager => LazyServiceProvider.LazyGetRequiredService<MainPriceListManager>();

        public override async Task ProcessEventAsync(MainPriceListServiceActionDoneEto eventData, string tenantName)
        {
            // Reading Value on a failed FluentResults result throws, so if the price list cannot
            // be loaded the handler stops here before any description or log is built.
            var mainPriceList = (await _mainPriceListManager.GetAsync(eventData.MainPriceListId)).Value;

            string? actionDescription;

            // The localization key is the enum's type name plus the action's numeric value. If the
            // action's byte value were 2, the key would be "MainPriceListLogActionEnum:2". For a
            // raise that carries a percentage, that value is passed as the format argument, so a
            // percentage of 10 fills the resource string's placeholder with "10".
            if (eventData.Action == MainPriceListLogActionEnum.RaiseMainPriceList && eventData.RaisePercentage.HasValue)
            {
                actionDescription = _localizer[$"{nameof(MainPriceListLogActionEnum)}:{(byte)eventData.Action}", eventData.RaisePercentage.ToString()];
            }
            else if (eventData.Action == MainPriceListLogActionEnum.DiscountMainPriceList && eventData.DiscountPersentage.HasValue)
            {
                // Same key scheme as the raise branch, with the discount percentage used as the
                // format argument.
                actionDescription = _localizer[$"{nameof(MainPriceListLogActionEnum)}:{(byte)eventData.Action}", eventData.DiscountPersentage.ToString()!];
            }
            else
            {
                // Used for every other action. It is also used for a raise or discount event whose
                // percentage is null, so the resource string is looked up without any format
                // argument.
                actionDescription = _localizer[$"{nameof(MainPriceListLogActionEnum)}:{(byte)eventData.Action}"];

            }


            // The creation time is the moment the event is handled, not a time carried by the
            // event. The price list's id, code and name come from the loaded entity, while
            // creator, service and price figures come from the event.
            var log = MainPriceListLogValueObject.Create(new Args.MainPriceList.CreateMainPriceListLogArgs
            {
                CreationTime = DateTime.UtcNow,
                CreatorId = eventData.CreatorId,
                CreatorName = eventData.CreatorName,
                MainPriceListId = mainPriceList.Id,
                MainPriceListCode = mainPriceList.Code,
                MainPriceListName = mainPriceList.Name,
                Action = eventData.Action,
                ServiceId = eventData.ServiceId,
                ServiceCode = eventData.ServiceCode,
                ServiceName = eventData.ServiceName,
                ServiceOldPrice = eventData.ServiceOldPrice,
                ServiceUpdatedPrice = eventData.ServiceUpdatedPrice,
                ServiceOldDeposit = eventData.ServiceOldDeposit,
                ServiceUpdatedDeposit = eventData.ServiceUpdatedDeposit,
                RaisePercentage = eventData.RaisePercentage,
                DiscountPersentage = eventData.DiscountPersentage,
                ActionDescription = actionDescription,
            });
            // AddMainPriceListLog is synchronous and reports problems through its Result instead
            // of throwing.
            var result = _mainPriceListManager.AddMainPriceListLog(mainPriceList, log);
            if (result.IsFailed)
            {
                // A failure is only logged, so the caller of the handler never sees it.
                Logger.LogCritical("Unable to Add Main Price List Log, The Following Errors were Detected: {errors}, Service: {service}, Handler: {handler}", result.Errors, nameof(MainPriceListServiceActionDoneLocalEventHandler), nameof(HandleEventAsync));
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
        ///         MainPriceListServiceActionDoneEto eventData)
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
        protected override Dictionary<string, string> GetScopeInformation(MainPriceListServiceActionDoneEto eventData)
        {
            // Dictionary.Add throws on a duplicate key, so this relies on the base scope not
            // already containing "TenantId" or "MainPriceListId".
            var dictionary = base.GetScopeInformation(eventData);
            dictionary.Add("TenantId", eventData.TenantId.ToString());
            dictionary.Add("MainPriceListId", eventData.MainPriceListId.ToString());
            return dictionary;
        }
    }
}
