/*
 * Carries a service newly added to a main price list into every coverage plan that uses that list.
 * The handler loads the service and queries for coverage plans whose parent, complementary or last
 * complementary price-list slot points at the event's list and whose synchronization is not
 * locked. For each such plan it builds a CreateCoveragePlanServiceArgs from the plan, the matching
 * slot and the service. All rows go to CoveragePlanServiceManager in a single call. A failure to
 * load the service or the query ends the handler after a critical log, and a failure to add is
 * logged but not thrown.
 */
using FluentResults;
using Melteria.Masterdata.Args.CoveragePlan;
using Melteria.Masterdata.Args.CoveragePlanService;
using Melteria.Masterdata.CoveragePlan;
using Melteria.Masterdata.CoveragePlanService;
using Melteria.Masterdata.LocalEventArgs.MainPriceListService;
using Melteria.Masterdata.Service;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus;
using Volo.Abp.Guids;
using Volo.Abp.Uow;

namespace Melteria.Masterdata.MainPriceListService.EventHandlers
{
    public class MainPriceListServiceAddedLocalEventHandler : LocalEventHandlerBase<MainPriceListServiceAddedLocalEventHandler, MainPriceListServiceAddedLocalEto>
    {
        /// <summary>
        /// Each dependency is resolved through ABP's lazy service provider on first access, and the
        /// lookup throws if no implementation is registered.
        /// </summary>
        private ServiceManager _serviceManager => LazyServiceProvider.LazyGetRequiredService<ServiceManager>();
        private CoveragePlanManager _coveragePlanManager => LazyServiceProvider.LazyGetRequiredService<CoveragePlanManager>();
        private CoveragePlanServiceManager _coveragePlanServiceManager => LazyServiceProvider.LazyGetRequiredService<CoveragePlanServiceManager>();
        private IGuidGenerator _guidGenerator => LazyServiceProvider.LazyGetRequiredService<IGuidGenerator>();


        /// <summary>
        /// ABP runs the method inside a unit of work, so the rows added below are saved together
        /// when the method finishes without an exception.
        /// </summary>
        [UnitOfWork]
        public override async Task ProcessEventAsync(MainPriceListServiceAddedLocalEto eventData, string tenantName)
        {
            //get service detail
            var service = await _serviceManager.GetAsync(eventData.ServiceId);
            // Without the service there is nothing to copy into the rows, so the handler logs and
            // stops without touching any coverage plan.
            if (service.IsFailed)
            {
                Logger.LogCritical("Error while getting the service: {error}", service.Errors);
                return;
            }

            //get coverage plan list
            var coveragePlanQueryable = await _coveragePlanManager.GetQueryableAsync();

            // Reaching this check means the service was found, but no rows are built if the
            // coverage plan query itself cannot be obtained.
            if (coveragePlanQueryable.IsFailed)
            {
                Logger.LogCritical("Error while getting coverage plan query: {serviceId}", coveragePlanQueryable.Errors);
                return;
            }

            // A plan matches when any of its three slots references the event's price list. For
            // example, a plan whose parent slot points to list A and whose complementary slot
            // points to list B is picked for an event on B. Plans with LockSynchronization set are
            // excluded even when a slot matches. ToList runs the query once, here.
            var coveragePlanList = coveragePlanQueryable.Value.Where(x => (
                                                                          (x.ParentCoveragePlan != null && x.ParentCoveragePlan.PriceListId == eventData.MainPriceListId) ||
                                                                          (x.ComplementaryCoveragePlan != null && x.ComplementaryCoveragePlan.PriceListId == eventData.MainPriceListId) ||
                                                                          (x.LastComplementaryCoveragePlan != null && x.LastComplementaryCoveragePlan.PriceListId == eventData.MainPriceListId))
                                                                       && !x.LockSynchronization).ToList();
            // Collects one row per matching plan so that all of them can be added in one manager
            // call.
            var priceListServices = new List<CreateCoveragePlanServiceArgs>();

            foreach (var coveragePlan in coveragePlanList)
            {
                // Picks the slot that matched. Its coverage percentage becomes the row's insurance
                // coverage, and the slot's own data becomes the row's main price list.
                var priceList = GetPriceList(coveragePlan, eventData.MainPriceListId);
                // Skips a plan when none of its slots references the event's price list.
                if (priceList == null) continue;

                // Each row gets a fresh id from IGuidGenerator and takes its price from the event,
                // not from the service. Synchronization starts unlocked and the refundable
                // percentage is fixed at 100. The taxable, discountable, pre-authorization,
                // refundable and reporting-time values are copied from the service.
                var priceListService = new CreateCoveragePlanServiceArgs()
                {
                    Id = _guidGenerator.Create(),
                    CoveragePlan = ToCreateCoveragePlanValueObjectArgs(coveragePlan),
                    MainPriceList = ToCoveragePlanMainPriceListValueObjectArgs(priceList),
                    Service = ToCreateUpdateCoveragePlanServiceValueObjectArgs(service.Value),
                    InsuranceCoveragePercentage = priceList.CoveragePercentage,
                    ServicePrice = eventData.ServicePrice,
                    LockSynchronization = false,
                    Taxable = service.Value.Taxable,
                    Discountable = service.Value.Discountable,
                    PreAuthorization = service.Value.PreAuthorization,
                    Refundable = service.Value.Refundable,
                    RefundablePercentage = 100,
                    DefaultReportingTime = service.Value.DefaultReportingTime,

                };
                priceListServices.Add(priceListService);
            }

            //Handle the event
            var result = await _coveragePlanServiceManager.AddPriceListServiceAsync(priceListServices);
            // The manager is called even when no plan matched, in which case it receives an empty
            // list.
            if (result.IsSuccess)
            {
                Logger.LogInformation("Coverage Plan Price List Service  Added {service}", nameof(MainPriceListServiceAddedLocalEventHandler));
            }
            else
            {
                Logger.LogCritical("Error while adding the coverage plan price list services: {errors}", result.Errors);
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
        ///         MainPriceListServiceAddedLocalEto eventData)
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
        protected override Dictionary<string, string> GetScopeInformation(MainPriceListServiceAddedLocalEto eventData)
        {
            // Dictionary.Add throws on a duplicate key, so this relies on the base scope not
            // already containing these two keys.
            var dictionary = base.GetScopeInformation(eventData);
            dictionary.Add("TenantId", eventData.TenantId.ToString());
            dictionary.Add("MainPriceListId", eventData.MainPriceListId.ToString());
            return dictionary;
        }


        /// <summary>
        /// Checks the slots in a fixed order: parent, then complementary, then last complementary.
        /// A plan that references the same list in two slots therefore gets the earlier slot's
        /// data. Empty slots are null and are skipped by the null-conditional comparison, and the
        /// method returns null when no slot matches.
        /// </summary>
        private CoveragePlanPriceListValueObject? GetPriceList(CoveragePlanEntity entity, Guid priceListId)
        {
            var priceLists = new CoveragePlanPriceListValueObject[] { entity.ParentCoveragePlan, entity.ComplementaryCoveragePlan, entity.LastComplementaryCoveragePlan };
            return priceLists.FirstOrDefault(priceList => priceList?.PriceListId == priceListId);
        }

        /// <summary>
        /// Copies the plan's identity and its two synchronization-related flags into the
        /// value-object args stored on each coverage plan service row.
        /// </summary>
        private CreateUpdateCoveragePlanValueObjectArgs ToCreateCoveragePlanValueObjectArgs(CoveragePlanEntity coveragePlan)
        {
            return new CreateUpdateCoveragePlanValueObjectArgs
            {
                Id = coveragePlan.Id,
                Code = coveragePlan.Code,
                Name = coveragePlan.Name,
                LockSynchronization = coveragePlan.LockSynchronization,
                ForceUseOfProviderServiceCode = coveragePlan.ForceUseOfProviderServiceCode
            };
        }

        /// <summary>
        /// Renames the slot's PriceListId, PriceListCode and PriceListName to Id, Code and Name,
        /// and carries over its percentage, coverage percentage and increase flag unchanged.
        /// </summary>
        private CoveragePlanMainPriceListValueObjectArgs ToCoveragePlanMainPriceListValueObjectArgs(CoveragePlanPriceListValueObject mainPriceList)
        {
            return new CoveragePlanMainPriceListValueObjectArgs
            {
                Id = mainPriceList.PriceListId,
                Code = mainPriceList.PriceListCode,
                Name = mainPriceList.PriceListName,
                Percentage = mainPriceList.Percentage,
                CoveragePercentage = mainPriceList.CoveragePercentage,
                IsIncrease = mainPriceList.IsIncrease
            };
        }

        /// <summary>
        /// Reads ServiceGroup's id and name directly, so the service must have a non-null
        /// ServiceGroup or this mapping throws.
        /// </summary>
        private CreateUpdateCoveragePlanServiceValueObjectArgs ToCreateUpdateCoveragePlanServiceValueObjectArgs(ServiceEntity service)
        {
            return new CreateUpdateCoveragePlanServiceValueObjectArgs
            {
                ServiceId = service.Id,
                ServiceCode = service.Code,
                ServiceHisCode = service.HISCode,
                ServiceName = service.Name,
                SecondaryLanguageName = service.SecondaryLanguageName,
                ServiceType = service.ServiceType,
                ServiceGroupId = service.ServiceGroup.ServiceGroupId,
                ServiceGroupName = service.ServiceGroup.ServiceGroupName,
                RequireLTRT = service.RequireLTRT,
                RequiredPerformaingPhyscian = service.RequiredPerformaingPhyscian
            };
        }
    }
}
