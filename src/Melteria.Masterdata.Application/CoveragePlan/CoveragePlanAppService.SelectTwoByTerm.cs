/*
 * Builds select-list lookups of coverage plans matching a search term, either across all plans or
 * narrowed to one insurance provider and to plans linked to a service. Each method filters the
 * manager's plan queryable, projects matches to id, name and secondary-language name, loads them
 * at once and wraps them as a successful result.
 */
#region (using)

using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using FluentResults;
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;
using Microsoft.Extensions.Localization;
using Melteria.Masterdata;
using Melteria.Masterdata.Localization;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

#endregion (using)

namespace Melteria.Masterdata.CoveragePlan
{
    public partial class CoveragePlanAppService : ApplicationService, ICoveragePlanAppService
    {
        public async Task<ResultDto<PagedResultSelectDto<SelectTwoDto<Guid>>>> GetCoveragePlanSelectTwoByTermAsync(
            string term)
        {
            var queryable = (await _coveragePlanManager.GetQueryableAsync()).Value;
            // Both sides are trimmed and lowercased, so " Gold" matches "gold plan"; a null term
            // becomes empty, which matches every plan.
            queryable = queryable.Where(x => x.Name.Trim().ToLower().Contains((term ?? string.Empty).Trim().ToLower()));

            var lookupItems = queryable.Select(x => new SelectTwoDto<Guid>(x.Id)
            {
                Text = x.Name,
                SecondaryText = x.SecondaryLanguageName
            }).ToList();

            // No paging is applied: TotalCount is just the number of items loaded.
            var result = new PagedResultSelectDto<SelectTwoDto<Guid>>
            {
                Results = lookupItems,
                TotalCount = lookupItems.Count
            };
            return Result.Ok(result).ToResultDto();
        }

        public async Task<ResultDto<PagedResultSelectDto<SelectTwoDto<Guid>>>> GetCoveragePlanSelectTwoByTermAndServiceAsync(Guid providerId, string term, Guid serviceId)
        {
            // Only plans whose ids are in this set survive the filter below, so an empty set gives
            // an empty list.
            var coveragePlanResult = await _coveragePlanServiceManager.GetCoveragePlanIdsByServiceIdAsync(serviceId);
            var coveragePlanIds = coveragePlanResult.Value;

            var queryable = (await _coveragePlanManager.GetQueryableAsync()).Value;

            // A plan is kept only if it belongs to the provider, is linked to the service and its
            // name contains the term.
            queryable = queryable.Where(x =>
                x.InsuranceProvider.InsuranceProviderId == providerId
                &&
                coveragePlanIds.Contains(x.Id)
                &&
                x.Name.Trim().ToLower().Contains(term.Trim().ToLower()));

            var lookupItems = queryable.Select(x => new SelectTwoDto<Guid>(x.Id)
            {
                Text = x.Name,
                SecondaryText = x.SecondaryLanguageName
            }).ToList();

            var result = new PagedResultSelectDto<SelectTwoDto<Guid>>
            {
                Results = lookupItems,
                TotalCount = lookupItems.Count
            };
            return Result.Ok(result).ToResultDto();
        }
    }
}
