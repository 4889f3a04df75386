/*
 * Builds select-list data for coverage plans and checks uploaded spreadsheet rows before a
 * coverage plan import. The two list methods each get a coverage plan query from the manager,
 * filter it, project it into small DTOs, load it, and wrap the list with its count in a successful
 * result. ValidateExcelDataAsync does not throw on bad data. It collects localized error messages:
 * first for the sheet-wide provider and plan names, then for each row's service code and service
 * id. Row cells are looked up by localized header text, so column keys follow the current culture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentResults;
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Application.Services;

namespace Melteria.Masterdata.CoveragePlan;

public partial class CoveragePlanAppService : ApplicationService, ICoveragePlanAppService
{
    public async Task<ResultDto<PagedResultSelectDto<CoveragePlanValueObjectDto>>>
        GetSelectTwoListByProviderCategoryAsync(Guid providerCategoryId)
    {
        var query = (await _coveragePlanManager.GetQueryableAsync()).Value;

        // Only plans in the given provider category are kept; there is no paging, so TotalCount is
        // simply the number of items returned.
        query = query.Where(x => x.ProviderCategory.ProviderCategoryId == providerCategoryId);

        var result = query.Select(x => new CoveragePlanValueObjectDto(x.Id, x.Code, x.Name));

        // ToList runs the query once, and TotalCount is taken from the loaded list rather than
        // from a separate count query.
        var items = result.ToList();

        var dto = new PagedResultSelectDto<CoveragePlanValueObjectDto>
        {
            Results = items,
            TotalCount = items.Count
        };

        return Result.Ok(dto).ToResultDto();
    }

    public async Task<ResultDto<PagedResultSelectDto<SelectTwoDto<Guid>>>>
        GetSelectTwoListByProviderAndServiceAsync(Guid providerId, Guid serviceId)
    {
        var coveragePlanIdsResult =
            await _coveragePlanServiceManager.GetCoveragePlanIdsByServiceIdAsync(serviceId);

        var query = (await _coveragePlanManager.GetQueryableAsync()).Value;

        // A plan is kept only if it belongs to the provider and its id is among the plan ids
        // linked to the service.
        query = query.Where(x =>
            x.InsuranceProvider.InsuranceProviderId == providerId &&
            coveragePlanIdsResult.Value.Contains(x.Id));

        // Text carries the primary name and SecondaryText the secondary-language name, for
        // bilingual select lists.
        var result = query.Select(x => new SelectTwoDto<Guid>()
        {
            Id = x.Id,
            Text = x.Name,
            SecondaryText = x.SecondaryLanguageName
        });

        var items = result.ToList();

        var dto = new PagedResultSelectDto<SelectTwoDto<Guid>>
        {
            Results = items,
            TotalCount = items.Count
        };

        return Result.Ok(dto).ToResultDto();
    }

    private async Task<List<string>> ValidateExcelDataAsync(List<Dictionary<string, object>> excelData,
        HashSet<string> existingServiceHisCodesSet, HashSet<Guid> existingServiceIdsSet)
    {
        var errors = new List<string>();

        var serviceCodes = new HashSet<string>();
        var serviceNames = new HashSet<string>();
        // Distinct non-blank provider names across all rows; blank cells are skipped, so one name
        // plus some empty cells still counts as a single provider.
        var providerNames = excelData
            .Where(x => !string.IsNullOrWhiteSpace(x[Localizer["InsuranceProviderName"]]?.ToString()))
            .Select(x => x[Localizer["InsuranceProviderName"]].ToString()).Distinct().ToList();
        var coveragePlanNames = excelData
            .Where(x => !string.IsNullOrWhiteSpace(x[Localizer["CoveragePlanName"]]?.ToString()))
            .Select(x => x[Localizer["CoveragePlanName"]].ToString()).Distinct().ToList();

        // Exactly one distinct provider is required; zero or several each add one error and skip
        // the database lookup.
        if (providerNames.Count == 0)
        {
            errors.Add(Localizer["CoveragePlan:NoProviderInTheSheet"]);
        }
        else if (providerNames.Count > 1)
        {
            errors.Add(Localizer["CoveragePlan:MultipleProvidersInTheSheet",
                string.Join(", ", (IEnumerable<string>)providerNames)]);
        }
        else
        {
            var providerName = providerNames[0];
            if (!await(await _providerManager.GetQueryableAsync()).Value.AnyAsync(p => p.Name == providerName))
            {
                errors.Add(Localizer["CoveragePlan:ProviderNotExist", providerName]);
            }
        }

        if (coveragePlanNames.Count == 0)
        {
            errors.Add(Localizer["CoveragePlan:NoCoveragePlanInTheSheet"]);
        }
        else if (coveragePlanNames.Count > 1)
        {
            errors.Add(Localizer["CoveragePlan:MultipleCoveragePlansInTheSheet",
                string.Join(", ", (IEnumerable<string>)coveragePlanNames)]);
        }
        else
        {
            var coveragePlanName = coveragePlanNames[0];
            // FirstOrDefault lets the plan check run even when the provider check failed: it
            // yields null when no provider name exists, and the first name seen when there are
            // several.
            var providerName = providerNames.FirstOrDefault();
            // The plan must exist by exact name under the provider whose name matches the sheet's
            // provider name.
            if (!await(await _coveragePlanManager.GetQueryableAsync()).Value.AnyAsync(cp =>
                    cp.Name == coveragePlanName && cp.InsuranceProvider.InsuranceProviderName == providerName))
            {
                errors.Add(Localizer["CoveragePlan:CoveragePlanNotExist", coveragePlanName, providerName]);
            }
        }

        for (var i = 0; i < excelData.Count; i++)
        {
            var row = excelData[i];
            // Data row index 0 is spreadsheet row 2, so i = 3 is reported as row 5.
            var rowNumber = i + 2; // Account for header row

            // A missing or null code cell is a required-field error; any other value is checked
            // against the known codes and against earlier rows.
            if (row.TryGetValue(Localizer["ServiceHISCode"], out var serviceCode) && serviceCode != null)
            {
                var code = serviceCode.ToString();
                if (!existingServiceHisCodesSet.Contains(code))
                {
                    errors.Add(Localizer["CoveragePlan:ServiceDoesNotExist", rowNumber, code]);
                }

                // HashSet.Add returns false on a repeat, so the duplicate is reported at each
                // later row; a code in rows 2 and 5 gives one error at row 5.
                if (!serviceCodes.Add(code))
                {
                    errors.Add(Localizer["CoveragePlan:DuplicateService", rowNumber, "ServiceHISCode", code]);
                }
            }
            else
            {
                errors.Add(Localizer["CoveragePlan:ServiceIsRequired", rowNumber, "ServiceHISCode"]);
            }

            // Both a name and a parseable Id are needed; an unparseable Id is also reported as a
            // missing ServiceName. Existence is checked by id, but the message shows the name.
            if (row.TryGetValue(Localizer["ServiceName"], out var serviceName) && serviceName != null &&
                row.TryGetValue(Localizer["Id"], out var id) && Guid.TryParse(id?.ToString(), out var serviceId))
            {
                var name = serviceName.ToString();
                if (!existingServiceIdsSet.Contains(serviceId))
                {
                    errors.Add(Localizer["CoveragePlan:ServiceDoesNotExist", rowNumber, name]);
                }

                if (!serviceNames.Add(name))
                {
                    errors.Add(Localizer["CoveragePlan:DuplicateService", rowNumber, "ServiceName", name]);
                }
            }
            else
            {
                errors.Add(Localizer["CoveragePlan:ServiceIsRequired", rowNumber, "ServiceName"]);
            }
        }

        // An empty list means the sheet passed every check.
        return errors;
    }

    private bool IsRowEmpty(Dictionary<string, object> row)
    {
        var keysToCheck = new[]
        {
            Localizer["InsuranceProviderName"],
            Localizer["CoveragePlanName"],
            Localizer["ServiceName"],
            Localizer["ServiceHISCode"],
        };

        // A row counts as empty when each of the four columns is absent, null or whitespace; the
        // Id column is not considered.
        return keysToCheck.All(key => !row.ContainsKey(key) || row[key] == null ||
                                      string.IsNullOrWhiteSpace(row[key].ToString()));
    }

    private bool ShouldRebuildServices(CoveragePlanEntity entity, CreateUpdateCoveragePlanDto input)
    {
        // Services are rebuilt when price lists change or when a locked plan is being unlocked;
        // turning the lock on by itself does not trigger a rebuild.
        return ArePriceListsChanged(entity, input) || (entity.LockSynchronization && !input.LockSynchronization);
    }
}
