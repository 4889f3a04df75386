/*
 * Builds and refreshes a coverage plan's per-service price rows from up to three tiered price
 * lists: parent, complementary and last complementary. For a new plan, GetPriceListDataAsync walks
 * the tiers in order and loads each tier's services. It turns them into entities through
 * GetCoveragePlanServiceEntity, and when a service repeats, the earlier tier wins. On update,
 * GetUpdatedCurrentPriceListsServicesAsync reprices the stored rows only when
 * ArePriceListsDataChanged reports a change in a tier. The row-based helpers build or overwrite
 * service entries from a dictionary keyed by localized column names, and read its numbers through
 * ParseDecimal.
 */
using FluentResults;
using Microsoft.EntityFrameworkCore;
using Melteria.Masterdata.Args.CoveragePlan;
using Melteria.Masterdata.Args.CoveragePlanService;
using Melteria.Masterdata.Args.MainPriceListService;
using Melteria.Masterdata.CoveragePlanService;
using Melteria.Masterdata.Localization;
using Microsoft.Extensions.Localization;
using Volo.Abp.Application.Services;
using Melteria.Masterdata.MainPriceListService;

namespace Melteria.Masterdata.CoveragePlan;

public partial class CoveragePlanAppService : ApplicationService, ICoveragePlanAppService
{
    /// <summary>
    /// Resolves each tier's price list from the group members, then queries that list's services
    /// and adds priced entities to result.SerciceList. A tier is handled only when every tier above
    /// it is present, and each step can stop early with a failure.
    /// </summary>
    private async Task<Result<CoveragePlanPriceListData>> GetPriceListDataAsync(Guid coveragePlanId, CreateUpdateCoveragePlanDto input)
    {
        var priceListEntities = await GetGroupMembersAsync(input);
        var result = new CoveragePlanPriceListData();
        // With no group members this returns a successful, empty result, even when tiers are set
        // on the input.
        if (!priceListEntities.Any())
        {
            return result;
        }
        // Without a parent tier, nothing is priced, and the complementary tiers are ignored.
        if (input.ParentCoveragePlan == null)
        {
            return result;
        }
        // The tier's price list must be among the loaded group members; otherwise the call fails
        // with error 411.
        var parentPriceList = priceListEntities.FirstOrDefault(x => x.Id == input.ParentCoveragePlan.PriceListId);
        if (parentPriceList == null)
        {
            return Result.Fail(Localizer["ErrorCode:Masterdata:411", "MainPriceList", "PriceListId"]);
        }
        result.ParentCoveragePlan = CoveragePlanMapper.ToCreateCoveragePlanPriceListValueObjectArgs(parentPriceList, input.ParentCoveragePlan);
        var parentPriceListServicesResult = await _mainPriceListServiceManager.GetQueryableByMainPriceListIdAsync(new MainPriceListServiceCreateFilteredQueryArgs()
        {
            MainPriceListId = input.ParentCoveragePlan.PriceListId
        });
        if (parentPriceListServicesResult.IsFailed)
        {
            return Result.Fail(parentPriceListServicesResult.Errors);
        }
        // Every service of the parent price list is taken, with no filtering.
        result.SerciceList.AddRange(GetCoveragePlanServiceEntity(coveragePlanId, input, result.ParentCoveragePlan, await parentPriceListServicesResult.Value.ToListAsync()));
        if (input.ComplementaryCoveragePlan == null)
        {
            return result;
        }
        var complementaryPriceList = priceListEntities.FirstOrDefault(x => x.Id == input.ComplementaryCoveragePlan.PriceListId);
        if (complementaryPriceList == null)
        {
            return Result.Fail(Localizer["ErrorCode:Masterdata:411", "MainPriceList", "PriceListId"]);
        }
        result.ComplementaryCoveragePlan = CoveragePlanMapper.ToCreateCoveragePlanPriceListValueObjectArgs(complementaryPriceList, input.ComplementaryCoveragePlan);
        var complementaryPriceListServicesResult = await _mainPriceListServiceManager.GetQueryableByMainPriceListIdAsync(new MainPriceListServiceCreateFilteredQueryArgs()
        {
            MainPriceListId = input.ComplementaryCoveragePlan.PriceListId
        });
        if (complementaryPriceListServicesResult.IsFailed)
        {
            return Result.Fail(complementaryPriceListServicesResult.Errors);
        }
        // The complementary tier only fills gaps. For example, if the parent holds S1 and S2 and
        // the complementary list holds S2 and S3, only S3 is added, priced with the complementary
        // tier's values.
        var serrviceIds = result.SerciceList.Select(s => s.Service.Id);
        var omitedServices = await complementaryPriceListServicesResult.Value.Where(s => !serrviceIds.Contains(s.Service.Id)).ToListAsync();
        result.SerciceList.AddRange(GetCoveragePlanServiceEntity(coveragePlanId, input, result.ComplementaryCoveragePlan, omitedServices));
        if (input.LastComplementaryCoveragePlan == null)
        {
            return result;
        }
        var lastComplementaryPriceList = priceListEntities.FirstOrDefault(x => x.Id == input.LastComplementaryCoveragePlan.PriceListId);
        if (lastComplementaryPriceList == null)
        {
            return Result.Fail(Localizer["ErrorCode:Masterdata:411", "MainPriceList", "PriceListId"]);
        }
        result.LastComplementaryCoveragePlan = CoveragePlanMapper.ToCreateCoveragePlanPriceListValueObjectArgs(lastComplementaryPriceList, input.LastComplementaryCoveragePlan);
        var lastComplementaryPriceListServicesResult = await _mainPriceListServiceManager.GetQueryableByMainPriceListIdAsync(new MainPriceListServiceCreateFilteredQueryArgs()
        {
            MainPriceListId = input.LastComplementaryCoveragePlan.PriceListId
        });
        if (lastComplementaryPriceListServicesResult.IsFailed)
        {
            return Result.Fail(lastComplementaryPriceListServicesResult.Errors);
        }
        // Recomputed after the complementary additions, so the last tier skips services already
        // supplied by either earlier tier.
        serrviceIds = result.SerciceList.Select(s => s.Service.Id);
        var lastOmitedServices = await lastComplementaryPriceListServicesResult.Value.Where(s => !serrviceIds.Contains(s.Service.Id)).ToListAsync();
        result.SerciceList.AddRange(GetCoveragePlanServiceEntity(coveragePlanId, input, result.LastComplementaryCoveragePlan, lastOmitedServices));

        return result;
    }

    /// <summary>
    /// Prices each service with the tier's own percentages, unless the tier has an override for the
    /// service's group.
    /// </summary>
    private List<CoveragePlanServiceEntity> GetCoveragePlanServiceEntity(Guid coveragePlanId, CreateUpdateCoveragePlanDto input, CreateCoveragePlanPriceListValueObjectArgs priceList, IReadOnlyCollection<MainPriceListServiceEntity> services)
    {
        return services.Select(service =>
        {
            var coveragePercentage = priceList.CoveragePercentage;
            var percentage = priceList.Percentage;
            var increase = priceList.IsIncrease;
            decimal fixedPrice = default;
            // The first group entry matching the service's group replaces all three tier values
            // and supplies a fixed price. Without a match, the fixed price stays 0.
            if (priceList.ServiceGroups.Any(s => s.ServiceGroupId == service.Service.ServiceGroupId))
            {
                var item = priceList.ServiceGroups.First(s => s.ServiceGroupId == service.Service.ServiceGroupId);
                coveragePercentage = item.CoveragePercentage;
                percentage = item.Percentage;
                increase = item.IsIncrease;
                fixedPrice = item.FixedPrice;
            }

            // The service's own base price and deposit go into the manager's calculation, which
            // returns all five price figures.
            var (patientPrice,
                coveragePrice,
                servicePrice,
                deposit,
                patientPercentage
            ) = _coveragePlanServiceManager.CalculateServicePrices(service.ServicePrice, service.Deposit, percentage, coveragePercentage, increase, fixedPrice);

            var coveragePlanArgs = CoveragePlanMapper.ToCreateCoveragePlanValueObjectArgs(input, coveragePlanId);
            var priceListArgs = CoveragePlanMapper.ToCoveragePlanMainPriceListValueObjectArgs(priceList.PriceListId, priceList.PriceListCode, priceList.PriceListName, coveragePercentage, percentage, increase);

            // Each entity gets a fresh id from GuidGenerator.
            return CoveragePlanServiceEntity.Create(CoveragePlanMapper.ToCreateCoveragePlanServiceArgs(service, GuidGenerator.Create(), priceListArgs, coveragePlanArgs, patientPrice, coveragePrice, servicePrice, deposit, patientPercentage, coveragePercentage));

        }).ToList();
    }

    /// <summary>
    /// Loads the plan's stored service rows and recalculates them in place against the input tiers.
    /// It returns the rows that belong to those tiers.
    /// </summary>
    private async Task<List<CoveragePlanServiceEntity>> GetUpdatedCurrentPriceListsServicesAsync(CoveragePlanEntity entity, CreateUpdateCoveragePlanDto input)
    {
        var serviceListResult = await _coveragePlanServiceManager.GetQueryableAsync();
        var currentServicesList = serviceListResult.Value.Where(x => x.CoveragePlan.Id == entity.Id).ToList();

        // When no tier's price data differs, all stored rows come back untouched, including rows
        // with no price list.
        if (!ArePriceListsDataChanged(entity, input))
        {
            return currentServicesList;
        }

        var priceListIds = currentServicesList.Where(s => s.MainPriceList != null).Select(s => s.MainPriceList.Id).Distinct().ToList();
        // Base prices are keyed by (price list id, service id). ToDictionaryAsync throws if the
        // same pair occurs twice across the queried price-list services.
        var basePrices = await (await _mainPriceListServiceManager.GetQueryableAsync()).Value.Where(s => priceListIds.Contains(s.MainPriceList.Id))
            .ToDictionaryAsync(s => (s.MainPriceList.Id, s.Service.Id), s => s.ServicePrice);
        // Only rows whose price list matches a non-null input tier appear in the returned list.
        // Rows tied to any other price list, or to none, are left out.
        return new[] { input.ParentCoveragePlan, input.ComplementaryCoveragePlan, input.LastComplementaryCoveragePlan }
            .Where(plan => plan != null)
            .SelectMany(plan => currentServicesList.Where(s => s.MainPriceList != null && s.MainPriceList.Id == plan.PriceListId)
                .Select(service =>
                {
                    // Rows marked LockSynchronization keep their stored prices.
                    if (service.LockSynchronization)
                    {
                        return service;
                    }
                    var coveragePercentage = plan.CoveragePercentage;
                    var percentage = plan.Percentage;
                    var increase = plan.IsIncrease;
                    decimal fixedPrice = default;
                    if (plan.ServiceGroups.Any(s => s.ServiceGroupId == service.Service.ServiceGroupId))
                    {
                        var item = plan.ServiceGroups.First(s => s.ServiceGroupId == service.Service.ServiceGroupId);
                        coveragePercentage = item.CoveragePercentage;
                        percentage = item.Percentage;
                        increase = item.IsIncrease;
                        fixedPrice = item.FixedPrice;
                    }
                    // The row's price-list snapshot takes the new coverage percentage and
                    // percentage, but IsIncrease is not written to it.
                    service.MainPriceList.SetCoveragePercentage(coveragePercentage);
                    service.MainPriceList.SetPercentage(percentage);
                    // When the price-list services hold no base price for this pair, the row's
                    // current ServicePrice is used instead.
                    var (patientPrice,
                        coveragePrice,
                        servicePrice,
                        deposit,
                        patientPercentage
                    ) = _coveragePlanServiceManager.CalculateServicePrices(basePrices.GetValueOrDefault((plan.PriceListId, service.Service.Id), service.ServicePrice), service.Deposit, percentage, coveragePercentage, increase, fixedPrice);

                    service.SetPatientPrice(patientPrice);
                    service.SetInsuranceCoveragePrice(coveragePrice);
                    service.SetPatientPercentage(patientPercentage);
                    service.SetServicePrice(servicePrice);
                    service.SetInsuranceCoveragePercentage(coveragePercentage);
                    service.SetDeposit(deposit);
                    // The provider code comes from the first stored row with the same service id,
                    // so a service listed under two price lists ends up with one shared code.
                    service.SetproviderServiceCode(currentServicesList.FirstOrDefault(s => s.Service.Id == service.Service.Id)?.ProviderServiceCode ?? service.ProviderServiceCode);

                    return service;
                })).ToList();
    }

    /// <summary>
    /// Returns true when the tiers skip a level: a last complementary tier without a complementary
    /// one, or a complementary tier without a parent.
    /// </summary>
    private bool NotValidPriceListOrder(CreateCovergePlanPriceList parent, CreateCovergePlanPriceList com, CreateCovergePlanPriceList lastCom)
    {
        return (lastCom != null && (com == null || lastCom == null)) || (com != null && parent == null);
    }

    /// <summary>
    /// True when a tier was added, removed, or pointed at a different price list id. Percentages
    /// are not compared here.
    /// </summary>
    private bool ArePriceListsChanged(CoveragePlanEntity entity, CreateUpdateCoveragePlanDto input)
    {
        return HasCoveragePlanChanged(entity.ParentCoveragePlan, input.ParentCoveragePlan) ||
               HasCoveragePlanChanged(entity.ComplementaryCoveragePlan, input.ComplementaryCoveragePlan) ||
               HasCoveragePlanChanged(entity.LastComplementaryCoveragePlan, input.LastComplementaryCoveragePlan);
    }

    /// <summary>
    /// Two nulls count as unchanged, and exactly one null counts as changed.
    /// </summary>
    private bool HasCoveragePlanChanged(CoveragePlanPriceListValueObject plan1, CreateCovergePlanPriceList plan2)
    {
        if (plan1 == null && plan2 == null) return false;
        if (plan1 == null || plan2 == null) return true;
        return plan1.PriceListId != plan2.PriceListId;
    }

    private bool ArePriceListsDataChanged(CoveragePlanEntity entity, CreateUpdateCoveragePlanDto input)
    {
        return HasPriceListDataChanged(entity.ParentCoveragePlan, input.ParentCoveragePlan) ||
               HasPriceListDataChanged(entity.ComplementaryCoveragePlan, input.ComplementaryCoveragePlan) ||
               HasPriceListDataChanged(entity.LastComplementaryCoveragePlan, input.LastComplementaryCoveragePlan);
    }

    /// <summary>
    /// Compares only tiers present on both sides, so adding or removing a tier reports no change
    /// here.
    /// </summary>
    private bool HasPriceListDataChanged(CoveragePlanPriceListValueObject plan1, CreateCovergePlanPriceList plan2)
    {
        if (plan1 == null || plan2 == null) return false;

        if (plan1.PriceListId != plan2.PriceListId) return true;

        if (plan1.CoveragePercentage != plan2.CoveragePercentage ||
            plan1.Percentage != plan2.Percentage ||
            plan1.IsIncrease != plan2.IsIncrease)
        {
            return true;
        }

        // A null input group list is treated as empty.
        var plan2ServiceGroups = plan2.ServiceGroups ?? [];

        // Count, then membership, then per-group values. For example, stored groups {A, B} against
        // input {A, A} pass the first two checks, but B then finds no input match and reports a
        // change.
        if (plan1.ServiceGroups.Count != plan2ServiceGroups.Count)
        {
            return true;
        }

        var plan1ServiceGroupIds = plan1.ServiceGroups.Select(x => x.ServiceGroupId).ToList();

        if (!plan2ServiceGroups.All(x => plan1ServiceGroupIds.Contains(x.ServiceGroupId)))
        {
            return true;
        }

        return plan1.ServiceGroups.Any(currentGroup =>
        {
            var inputGroup = plan2ServiceGroups.FirstOrDefault(sg => sg.ServiceGroupId == currentGroup.ServiceGroupId);
            return inputGroup == null ||
                   currentGroup.CoveragePercentage != inputGroup.CoveragePercentage ||
                   currentGroup.Percentage != inputGroup.Percentage ||
                   currentGroup.IsIncrease != inputGroup.IsIncrease ||
                   currentGroup.FixedPrice != inputGroup.FixedPrice;
        });
    }

    /// <summary>
    /// Overwrites a row's prices from an import row. A missing column key throws
    /// KeyNotFoundException, and the deposit is left as it was.
    /// </summary>
    private void UpdateCoveragePlanService(CoveragePlanServiceEntity existingService, Dictionary<string, object> row)
    {
        var patientPrice = ParseDecimal(row[Localizer["PatientPrice"]]);
        var coveragePrice = ParseDecimal(row[Localizer["CoveragePrice"]]);
        var coveragePercentage = ParseDecimal(row[Localizer["CoveragePercentage"]]);

        // The service price is rebuilt from its two shares, and the patient percentage is the
        // complement of the coverage percentage. For example, patient 30, coverage 70 and coverage
        // 70% give a service price of 100 and a patient percentage of 30.
        existingService.SetServicePrice(patientPrice + coveragePrice);
        existingService.SetPatientPercentage(100 - coveragePercentage);
        existingService.SetPatientPrice(patientPrice);
        existingService.SetInsuranceCoveragePercentage(coveragePercentage);
        existingService.SetInsuranceCoveragePrice(coveragePrice);
        // An empty cell leaves the provider code null.
        existingService.SetproviderServiceCode(row[Localizer["ProviderServiceCode"]]?.ToString());
    }

    /// <summary>
    /// Builds a new, unlocked row from an import row and the catalogue service. Prices are derived
    /// the same way as in UpdateCoveragePlanService, and RefundablePercentage is fixed at 100.
    /// </summary>
    private CoveragePlanServiceEntity CreateCoveragePlanService(CoveragePlanEntity coveragePlan, Melteria.Masterdata.Service.ServiceEntity service, Dictionary<string, object> row)
    {
        var patientPrice = ParseDecimal(row[Localizer["PatientPrice"]]);
        var coveragePrice = ParseDecimal(row[Localizer["CoveragePrice"]]);
        var coveragePercentage = ParseDecimal(row[Localizer["CoveragePercentage"]]);

        var args = new CreateCoveragePlanServiceArgs
        {
            Id = Guid.NewGuid(),
            ServicePrice = patientPrice + coveragePrice,
            InsuranceCoveragePercentage = coveragePercentage,
            InsuranceCoveragePrice = coveragePrice,
            PatientPercentage = 100 - coveragePercentage,
            PatientPrice = patientPrice,
            Taxable = service.Taxable,
            LockSynchronization = false,
            Discountable = service.Discountable,
            PreAuthorization = service.PreAuthorization,
            Refundable = service.Refundable,
            RefundablePercentage = 100,
            DefaultReportingTime = service.DefaultReportingTime,
            CoveragePlan = CoveragePlanMapper.ToCreateCoveragePlanValueObjectArgs(coveragePlan),
            ProviderServiceCode = row[Localizer["ProviderServiceCode"]]?.ToString(),
            Service = new CreateUpdateCoveragePlanServiceValueObjectArgs
            {
                ServiceId = service.Id,
                ServiceCode = service.Code,
                ServiceName = service.Name,
                SecondaryLanguageName = service.SecondaryLanguageName,
                ServiceHisCode = service.HISCode,
                ServiceType = service.ServiceType,
                ServiceGroupId = service.ServiceGroup.ServiceGroupId,
                ServiceGroupName = service.ServiceGroup.ServiceGroupName,
                RequireLTRT = service.RequireLTRT,
                RequiredPerformaingPhyscian = service.RequiredPerformaingPhyscian
            }
        };

        return CoveragePlanServiceEntity.Create(args);
    }

    /// <summary>
    /// Parses with the invariant culture, so "12.5" reads as 12.5 under any server culture. A null
    /// or empty cell throws FormatException.
    /// </summary>
    private decimal ParseDecimal(object value)
    {
        return decimal.Parse(value?.ToString() ?? string.Empty, System.Globalization.CultureInfo.InvariantCulture);
    }
}
