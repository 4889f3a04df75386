/*
 * Supports the coverage plan application service with three lookups. The first loads the documents
 * of a set of coverage plans and, when any document needs price approval, adds each plan's
 * enforcement flag and approval template from a second query. The second gathers the main price
 * lists tied to a plan's parent, complementary and last complementary plans. The third builds a
 * name-ordered select list of one insurance provider's active plans. Queryables come from the
 * coverage plan and main price list managers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentResults;
using System;
using Melteria.Masterdata.Provider;
using Melteria.Masterdata.MainPriceList;
using Microsoft.EntityFrameworkCore;
using Melteria.Shared.Common;
using Melteria.Masterdata.PagedResultToSelectTwo;

namespace Melteria.Masterdata.CoveragePlan
{
    public partial class CoveragePlanAppService : ApplicationService, ICoveragePlanAppService
    {
        public async Task<ResultDto<List<CoveragePlanDocumentViewDto>>> GetCoveragePlanDocumentListAsync(List<Guid> ids)
        {
            // A null or empty id list returns an empty successful result without querying.
            if (ids == null || !ids.Any())
                return Result.Ok(new List<CoveragePlanDocumentViewDto>()).ToResultDto();

            var queryableResult = await _coveragePlanManager.GetQueryableAsync();
     
            if (queryableResult.IsFailed)
                return Result.Fail<List<CoveragePlanDocumentViewDto>>(queryableResult.Errors).ToResultDto();

            // Each document of each matching plan becomes one DTO carrying that plan's Id and
            // Name, so a plan with no documents adds nothing.
            var dtoList = await queryableResult.Value
                .Where(coveragePlan => ids.Contains(coveragePlan.Id))
                .SelectMany(coveragePlan => coveragePlan.Documents.Select(doc => new CoveragePlanDocumentViewDto(doc.ProviderId, coveragePlan.Id, coveragePlan.Name, doc.Text, doc.Description, doc.Required, doc.Document, doc.IsPriceApproval, null, null, false)))
                .ToListAsync();

            // The second query runs only if at least one document is a price-approval document. It
            // then sets the approval settings on every DTO, including documents that are not
            // price-approval ones.
            if (dtoList.Any(x => x.IsPriceApproval))
            {
                var priceApprovalPlans = await queryableResult.Value.AsNoTracking()
                    .Where(coveragePlan => ids.Contains(coveragePlan.Id))
                    .Select(coveragePlan => new { Id = coveragePlan.Id, EnforcePriceApproval = coveragePlan.EnforcePriceApproval, PriceApprovalTemplate = coveragePlan.PriceApprovalTemplate })
                    .ToListAsync();

                dtoList = dtoList.Select(x =>
                {
                    // A DTO whose plan is not found gets EnforcePriceApproval false and a null
                    // template.
                    var plan = priceApprovalPlans.FirstOrDefault(p => p.Id == x.CoveragePlanId);
                    x.EnforcePriceApproval = plan?.EnforcePriceApproval ?? false;
                    x.PriceApprovalTemplate = plan?.PriceApprovalTemplate?.ToCoveragePlanPriceApprovalTemplateDto();
                    return x;
                }).ToList();
            }

            return (dtoList.Any()) ? Result.Ok(dtoList).ToResultDto() : Result.Ok(new List<CoveragePlanDocumentViewDto>()).ToResultDto();
        }

        public async Task<List<MainPriceListEntity>> GetGroupMembersAsync(CreateUpdateCoveragePlanDto input)
        {
            var queryableResult = await _mainPriceListManager.GetQueryableAsync();

            // A price list matches when its Id equals the PriceListId of any related plan that is
            // set. Unset plans are skipped, so with all three null the list is empty.
            return queryableResult.Value.Where(p =>
                    (input.ParentCoveragePlan != null &&
                     p.Id == input.ParentCoveragePlan.PriceListId) ||                                     // parent
                    (input.ComplementaryCoveragePlan != null &&
                     p.Id == input.ComplementaryCoveragePlan.PriceListId) ||                               // complementary
                    (input.LastComplementaryCoveragePlan != null &&
                     p.Id == input.LastComplementaryCoveragePlan.PriceListId)).ToList();                   // last complementary
        }

        public async Task<ResultDto<PagedResultSelectDto<SelectTwoDto<Guid>>>> GetActiveCoveragePlansSelectList(Guid providerId, string term)
        {
                var queryableResult = await _coveragePlanManager.GetQueryableAsync();

                if (queryableResult.IsFailed)
                    return Result.Fail<PagedResultSelectDto<SelectTwoDto<Guid>>>(queryableResult.Errors).ToResultDto();

                // Keeps only active plans whose insurance provider's InsuranceProviderId equals
                // providerId, then projects each to an Id and Name pair.
                var query = queryableResult.Value.Where(p => p.Active && p.InsuranceProvider.InsuranceProviderId == providerId)
                    .OrderBy(p => p.Name)
                    .Select(u => new SelectTwoDto<Guid>
                    {
                        Id = u.Id,
                        Text = u.Name
                    });

                // The term filters on Text, which holds the plan Name. A blank or whitespace term
                // returns all matching plans.
                if (!string.IsNullOrWhiteSpace(term))
                    query = query.Where(x => x.Text.Contains(term));

                // Every matching row is loaded and wrapped, with no page size applied.
                var data = new PagedResultSelectDto<SelectTwoDto<Guid>>(await query.ToListAsync());

                return data.ToResultDto();
            }
    }
}
