/*
 * Converts coverage plan service data between persisted entities, API DTOs and the argument
 * objects used to create or update domain objects. Entity-to-DTO methods flatten the loaded
 * CoveragePlan, Service and MainPriceList navigations into one record. DTO-to-args methods copy
 * only the editable pricing and flag values. Value-object args methods take snapshots of a plan, a
 * service or a price list so that their codes and names can be stored alongside the link. Every
 * method is a pure extension projection with no shared state.
 */
using System;
using System.Linq;
using Melteria.Masterdata.Args.CoveragePlan;
using Melteria.Masterdata.Args.CoveragePlanService;
using Melteria.Masterdata.CoveragePlan;
using Melteria.Masterdata.MainPriceList;
using Melteria.Masterdata.Service;

namespace Melteria.Masterdata.CoveragePlanService
{
    public static class CoveragePlanServiceMapper
    {
        /// <summary>
        /// Dereferences CoveragePlan and Service without null checks, so both navigations must be
        /// loaded before calling. RequireLTRT, RequiredPerformaingPhyscian and
        /// SecondaryLanguageName come from the service itself, and ForceUseOfProviderServiceCode
        /// comes from the plan, not from this link row.
        /// </summary>
        public static CoveragePlanServiceDto ToCoveragePlanServiceDto(this CoveragePlanServiceEntity source)
        {
            return new CoveragePlanServiceDto(
                source.Id,
                source.CoveragePlan.Id,
                source.CoveragePlan.Code,
                source.Service.Id,
                source.Service.Code,
                source.Service.HISCode,
                source.Service.Name,
                source.ServicePrice,
                source.Deposit,
                source.InsuranceCoveragePercentage,
                source.PatientPercentage,
                source.InsuranceCoveragePrice,
                source.PatientPrice,
                source.ProviderServiceCode,
                source.LockSynchronization,
                source.Taxable,
                source.Discountable,
                source.PreAuthorization,
                source.Refundable,
                source.Service.RequireLTRT,
                source.Service.RequiredPerformaingPhyscian,
                source.RefundablePercentage,
                source.MainPriceList?.Id,
                source.CoveragePlan.ForceUseOfProviderServiceCode,
                source.DefaultReportingTime,
                source.Service.SecondaryLanguageName);
        }

        /// <summary>
        /// Produces the same input shape that the validator checks. It carries the plan and service
        /// ids but not the link's own Id or its price list.
        /// </summary>
        public static CreateUpdateCoveragePlanServiceDto ToUpdateCoveragePlanServiceDto(this CoveragePlanServiceEntity source)
        {
            return new CreateUpdateCoveragePlanServiceDto
            {
                CoveragePlanId = source.CoveragePlan.Id,
                ServiceId = source.Service.Id,
                ServicePrice = source.ServicePrice,
                Deposit = source.Deposit,
                InsuranceCoveragePrice = source.InsuranceCoveragePrice,
                InsuranceCoveragePercentage = source.InsuranceCoveragePercentage,
                PatientPrice = source.PatientPrice,
                PatientPercentage = source.PatientPercentage,
                ProviderServiceCode = source.ProviderServiceCode,
                LockSynchronization = source.LockSynchronization,
                Taxable = source.Taxable,
                Discountable = source.Discountable,
                PreAuthorization = source.PreAuthorization,
                Refundable = source.Refundable,
                RefundablePercentage = source.RefundablePercentage,
                DefaultReportingTime = source.DefaultReportingTime,
            };
        }

        /// <summary>
        /// The caller supplies the new id. CoveragePlanId and ServiceId in the DTO are not copied
        /// here, so a caller that needs them must supply them by other means, such as the
        /// value-object args built below.
        /// </summary>
        public static CreateCoveragePlanServiceArgs ToCreateCoveragePlanServiceArgs(this CreateUpdateCoveragePlanServiceDto source, Guid id)
        {
            return new CreateCoveragePlanServiceArgs
            {
                Id = id,
                ServicePrice = source.ServicePrice,
                Deposit = source.Deposit,
                InsuranceCoveragePrice = source.InsuranceCoveragePrice,
                InsuranceCoveragePercentage = source.InsuranceCoveragePercentage,
                PatientPrice = source.PatientPrice,
                PatientPercentage = source.PatientPercentage,
                ProviderServiceCode = source.ProviderServiceCode,
                LockSynchronization = source.LockSynchronization,
                Taxable = source.Taxable,
                Discountable = source.Discountable,
                PreAuthorization = source.PreAuthorization,
                Refundable = source.Refundable,
                RefundablePercentage = source.RefundablePercentage,
                DefaultReportingTime = source.DefaultReportingTime,
            };
        }

        /// <summary>
        /// Snapshot of the plan's identity and sync flags, taken from an already loaded entity.
        /// </summary>
        public static CreateUpdateCoveragePlanValueObjectArgs ToCreateCoveragePlanValueObjectArgs(this CoveragePlanEntity source)
        {
            return new CreateUpdateCoveragePlanValueObjectArgs
            {
                Id = source.Id,
                Code = source.Code,
                Name = source.Name,
                LockSynchronization = source.LockSynchronization,
                ForceUseOfProviderServiceCode = source.ForceUseOfProviderServiceCode,
            };
        }

        /// <summary>
        /// ServiceGroup is dereferenced directly, so the service must have its group populated. The
        /// group id and name are flattened into the args.
        /// </summary>
        public static CreateUpdateCoveragePlanServiceValueObjectArgs ToCreateUpdateCoveragePlanServiceValueObjectArgs(this ServiceEntity source)
        {
            return new CreateUpdateCoveragePlanServiceValueObjectArgs
            {
                ServiceId = source.Id,
                ServiceCode = source.Code,
                ServiceHisCode = source.HISCode,
                ServiceName = source.Name,
                SecondaryLanguageName = source.SecondaryLanguageName,
                ServiceType = source.ServiceType,
                ServiceGroupId = source.ServiceGroup.ServiceGroupId,
                ServiceGroupName = source.ServiceGroup.ServiceGroupName,
                RequireLTRT = source.RequireLTRT,
                RequiredPerformaingPhyscian = source.RequiredPerformaingPhyscian,
            };
        }

        /// <summary>
        /// Copies only editable values. Neither the link id nor the plan and service ids are
        /// included, so an update through these args cannot move a link to another plan or service.
        /// </summary>
        public static UpdateCoveragePlanServiceArgs ToUpdateCoveragePlanServiceArgs(this CreateUpdateCoveragePlanServiceDto source)
        {
            return new UpdateCoveragePlanServiceArgs
            {
                ServicePrice = source.ServicePrice,
                Deposit = source.Deposit,
                InsuranceCoveragePercentage = source.InsuranceCoveragePercentage,
                InsuranceCoveragePrice = source.InsuranceCoveragePrice,
                PatientPrice = source.PatientPrice,
                PatientPercentage = source.PatientPercentage,
                ProviderServiceCode = source.ProviderServiceCode,
                LockSynchronization = source.LockSynchronization,
                Taxable = source.Taxable,
                Discountable = source.Discountable,
                PreAuthorization = source.PreAuthorization,
                Refundable = source.Refundable,
                RefundablePercentage = source.RefundablePercentage,
                DefaultReportingTime = source.DefaultReportingTime,
            };
        }

        /// <summary>
        /// Identity fields come from the price list entity, while the percentages and the
        /// IsIncrease direction come from the request. Each request service group becomes one args
        /// entry, in the same order. ToList materialises the projection so that the args do not
        /// hold a deferred query over the request.
        /// </summary>
        public static CreateCoveragePlanPriceListValueObjectArgs ToCreateCoveragePlanPriceListValueObjectArgs(this MainPriceListEntity source, CreateCovergePlanPriceList coveragePlanPriceList)
        {
            return new CreateCoveragePlanPriceListValueObjectArgs
            {
                PriceListId = source.Id,
                PriceListCode = source.Code,
                PriceListName = source.Name,
                CoveragePercentage = coveragePlanPriceList.CoveragePercentage,
                Percentage = coveragePlanPriceList.Percentage,
                IsIncrease = coveragePlanPriceList.IsIncrease,
                ServiceGroups = coveragePlanPriceList.ServiceGroups.Select(s => new CreateUpdateCoveragePlanPriceListServiceGroupValueObjectArgs
                {
                    ServiceGroupId = s.ServiceGroupId,
                    IsIncrease = s.IsIncrease,
                    Percentage = s.Percentage,
                    FixedPrice = s.FixedPrice,
                    CoveragePercentage = s.CoveragePercentage
                }).ToList()
            };
        }

        /// <summary>
        /// The positional constructors take IsIncrease, Percentage, CoveragePercentage at the top
        /// level, but CoveragePercentage before Percentage for each service group. Keep these
        /// argument orders aligned with the constructors when editing.
        /// </summary>
        public static CoveragePlanPriceListDto ToCoveragePlanPriceListDto(this CoveragePlanPriceListValueObject source)
        {
            return new CoveragePlanPriceListDto(
                source.PriceListId,
                source.PriceListCode,
                source.PriceListName,
                source.IsIncrease,
                source.Percentage,
                source.CoveragePercentage,
                source.ServiceGroups.Select(s => new CoveragePlanPriceListServiceGroups(s.ServiceGroupId, s.IsIncrease, s.CoveragePercentage, s.Percentage, s.FixedPrice)).ToList()
                );
        }
        /// <summary>
        /// Rebuilds args from an existing value object and replaces only the two top-level
        /// percentages. IsIncrease and every service group entry are carried over unchanged. For
        /// example, an entry with CoveragePercentage 80 and Percentage 10 called with (90, 5)
        /// becomes CoveragePercentage 90 and Percentage 5. Note that the coverage value is the
        /// first parameter.
        /// </summary>
        public static CreateCoveragePlanPriceListValueObjectArgs ToCreateCoveragePlanPriceListValueObjectArgs(this CoveragePlanPriceListValueObject source,
            decimal newCoveragePercentage, decimal newPercentage)
        {
            return new CreateCoveragePlanPriceListValueObjectArgs
            {
                PriceListId = source.PriceListId,
                PriceListCode = source.PriceListCode,
                PriceListName = source.PriceListName,
                IsIncrease = source.IsIncrease,
                Percentage = newPercentage,
                CoveragePercentage = newCoveragePercentage,
                ServiceGroups = source.ServiceGroups.Select(s => new CreateUpdateCoveragePlanPriceListServiceGroupValueObjectArgs
                {
                    ServiceGroupId = s.ServiceGroupId,
                    IsIncrease = s.IsIncrease,
                    Percentage = s.Percentage,
                    FixedPrice = s.FixedPrice,
                    CoveragePercentage = s.CoveragePercentage
                }).ToList()
            };
        }
    }
}
