/*
 * Extension methods that flatten a price list entry's nested MainPriceList and Service values into
 * the positional MainPriceListServiceDto, and that copy list-filter fields into the query args the
 * manager filters on.
 */
using Melteria.Masterdata.Args.MainPriceListService;

namespace Melteria.Masterdata.MainPriceListService
{
    public static class MainPriceListServiceMapper
    {
        /// <summary>
        /// Arguments are positional, so their order must match the DTO constructor. Swapping
        /// neighbours of the same type, such as the three decimal prices, would still compile but
        /// put values in the wrong fields.
        /// </summary>
        public static MainPriceListServiceDto ToMainPriceListServiceDto(this MainPriceListServiceEntity source)
            => new MainPriceListServiceDto(source.Id
                        , source.MainPriceList.Id
                        , source.MainPriceList.Code
                        , source.MainPriceList.Name
                        , source.MainPriceList.ActiveStatus
                        , source.Service.Id
                        , source.Service.HISCode
                        , source.Service.Code
                        , source.Service.Name
                        , source.ServicePrice
                        , source.ServiceReferencePrice
                        , source.Deposit
                        , source.Service.ServiceType
                        , source.Service.Taxable
                        , source.Service.Discountable
                        , source.Service.PreAuthorization
                        , source.Service.Refundable
                        , source.Service.RequiredPerformaingPhyscian
                        , source.Service.RequireLTRT
                        , source.Service.DefaultReportingTime);

        /// <summary>
        /// Sorting and paging fields are not copied; GetListAsync applies them to the returned
        /// query itself.
        /// </summary>
        public static MainPriceListServiceCreateFilteredQueryArgs ToMainPriceListServiceCreateFilteredQueryArgs(this MainPriceListServiceGetListDto source)
            => new MainPriceListServiceCreateFilteredQueryArgs()
            {
                MainPriceListId = source.MainPriceListId,
                ServiceId = source.ServiceId,
                Code = source.Code,
                HISCode = source.HISCode,
                Name = source.Name,
                ServiceType = source.ServiceType,
                PriceFrom = source.PriceFrom,
                PriceTo = source.PriceTo,
                Taxable = source.Taxable,
                Discountable = source.Discountable,
                PreAuthorization = source.PreAuthorization,
                Refundable = source.Refundable
            };
    }
}
