/*
 * Lists one insurance provider's coverage plans as select-list options, each carrying the plan's
 * id, name and secondary-language name, wrapped in a successful result. One method keeps plans
 * whose trimmed, lower-cased name contains the trimmed, lower-cased term. The other keeps plans
 * that are active or shown in menus while inactive, or every plan when the caller holds a
 * permission. Both call ToList on the manager's queryable, with no paging.
 */
using FluentResults;
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Authorization.Permissions;

namespace Melteria.Masterdata.CoveragePlan
{
    public partial class CoveragePlanAppService : ApplicationService, ICoveragePlanAppService
    {
        public async Task<ResultDto<PagedResultSelectDto<SelectTwoDto<Guid>>>> SearchByProviderIdAodSelectTwoAsync(
            Guid providerId,
            string term)
        {
            var query = (await _coveragePlanManager.GetQueryableAsync()).Value;
            // Both sides are trimmed and lower-cased, so " Gold " matches a plan named "GOLD
            // Plus".
            query = query.Where(x => x.InsuranceProvider.InsuranceProviderId == providerId &&
                                     (x.Name.Trim().ToLower().Contains(term.Trim().ToLower())));
            var selectTwos = query.Select(x => new SelectTwoDto<Guid>(x.Id)
            {
                Text = x.Name,
                SecondaryText = x.SecondaryLanguageName
            }).ToList();

            // TotalCount equals the number of rows returned, since every match is loaded.
            var resultSelectTwo = new PagedResultSelectDto<SelectTwoDto<Guid>>
            {
                Results = selectTwos,
                TotalCount = selectTwos.Count
            };
            return Result.Ok(resultSelectTwo).ToResultDto();
        }

        public async Task<ResultDto<List<SelectTwoDto<Guid>>>> SearchByProviderIdAodAndActiveAsync(Guid providerId)
        {
            var useCoveragePlanIfDisabled = false;

            // The grant is checked only when the permission is defined; otherwise the flag stays
            // false.
            var useCoveragePlanIfDisabledPermission = await LazyServiceProvider.LazyGetRequiredService<IPermissionDefinitionManager>().GetOrNullAsync("Ris.UseCoveragePlanIfDisabled");
            if (useCoveragePlanIfDisabledPermission != null)
            {
                useCoveragePlanIfDisabled = await AuthorizationService.IsGrantedAsync("Ris.UseCoveragePlanIfDisabled");
            }


            var query = (await _coveragePlanManager.GetQueryableAsync()).Value;
            // The captured flag is the same for every row, so when it is true, only the provider
            // filter applies.
            query = query.Where(x => ((
                                       x.InsuranceProvider
                                           .InsuranceProviderId == providerId) &&
                                      (x.Active ||
                                       x.ShowInMenuIfNotActive ||
                                       useCoveragePlanIfDisabled ==
                                       true)));
            var selectTwos = query.Select(x => new SelectTwoDto<Guid>(x.Id)
            {
                Text = x.Name,
                SecondaryText = x.SecondaryLanguageName
            }).ToList();

            return Result.Ok(selectTwos).ToResultDto();
        }
    }
}
