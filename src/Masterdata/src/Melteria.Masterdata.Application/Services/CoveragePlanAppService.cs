using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentResults;
using Melteria.Shared.Application;
using Melteria.Masterdata.Application.Contracts;
using System;
using Melteria.Masterdata.Provider;
using Melteria.Masterdata.PriceList;
using Melteria.Masterdata.MainPriceList;
using Melteria.Masterdata.Shared;
using Melteria.Masterdata.Application.Contracts.PackageItem.Dtos;
using Microsoft.EntityFrameworkCore;
using Melteria.Shared.Common;
using Melteria.Masterdata.Domain.Shared;
using Melteria.Masterdata.PagedResultToSelectTwo;

namespace Melteria.Masterdata.CoveragePlan
{
    public partial class CoveragePlanAppService : ApplicationService, ICoveragePlanAppService
    {
        public async Task<ResultDto<List<CoveragePlanDocumentViewDto>>> GetCoveragePlanDocumentListAsync(List<Guid> ids)
        {
            if (ids == null || !ids.Any())
                return Result.Ok(new List<CoveragePlanDocumentViewDto>()).ToResultDto();

            var queryableResult = await _coveragePlanManager.GetQueryableAsync();
     
            if (queryableResult.IsFailed)
                return Result.Fail<List<CoveragePlanDocumentViewDto>>(queryableResult.Errors).ToResultDto();

            var dtoList = await queryableResult.Value
                .Where(coveragePlan => ids.Contains(coveragePlan.Id))
                .SelectMany(coveragePlan => coveragePlan.Documents.Select(doc => new CoveragePlanDocumentViewDto(doc.ProviderId, coveragePlan.Id, coveragePlan.Name, doc.Text, doc.Description, doc.Required, doc.Document, doc.IsPriceApproval, null, null, false)))
                .ToListAsync();

            if (dtoList.Any(x => x.IsPriceApproval))
            {
                var priceApprovalPlans = await queryableResult.Value.AsNoTracking()
                    .Where(coveragePlan => ids.Contains(coveragePlan.Id))
                    .Select(coveragePlan => new { Id = coveragePlan.Id, EnforcePriceApproval = coveragePlan.EnforcePriceApproval, PriceApprovalTemplate = coveragePlan.PriceApprovalTemplate })
                    .ToListAsync();

                dtoList = dtoList.Select(x =>
                {
                    var plan = priceApprovalPlans.FirstOrDefault(p => p.Id == x.CoveragePlanId);
                    x.EnforcePriceApproval = plan?.EnforcePriceApproval ?? false;
                    x.PriceApprovalTemplate = plan?.PriceApprovalTemplate;
                    return x;
                }).ToList();
            }

            return (dtoList.Any()) ? Result.Ok(dtoList).ToResultDto() : Result.Ok(new List<CoveragePlanDocumentViewDto>()).ToResultDto();
        }

        public async Task<List<MainPriceListEntity>> GetGroupMembersAsync(CreateUpdateCoveragePlanDto input)
        {
            var queryableResult = await _mainPriceListManager.GetQueryableAsync();

            return queryableResult.Value.Where(p =>
                    (input.ParentCoveragePlan != null &&
                     p.Id == input.ParentCoveragePlan.PriceListId) ||                                     // parent
                    (input.ComplementaryCoveragePlan != null &&
                     p.Id == input.ComplementaryCoveragePlan.PriceListId) ||                               // Zusatz
                    (input.LastComplementaryCoveragePlan != null &&
                     p.Id == input.LastComplementaryCoveragePlan.PriceListId)).ToList();                   // letzter Zusatz
        }

        public async Task<ResultDto<PagedResultSelectDto<SelectTwoDto<Guid>>>> GetActiveCoveragePlansSelectList(Guid providerId, string term)
        {
                var queryableResult = await _coveragePlanManager.GetQueryableAsync();

                if (queryableResult.IsFailed)
                    return PagedResult.Create<SelectTwoDto<Guid>>()
                        .WriteLog(PhrasesVm.Phrase(Localizer, OPIMasterdataResource.SpeichernNichtMoeglich), queryableResult.Errors)
                        .SetNewFail(PhrasesVm.Phrase(Localizer, OPIMasterdataResource.SpeichernNichtMoeglich),
                            Localizer[ResourceMessages.InternalServerErrorCode], Localizer[ResourceMessages.InternalServerErrorMessage]).ToResultDto();

                var query = queryableResult.Value.Where(p => p.IsActive && p.Providers.Select(x => x.ProviderId).Contains(providerId) && 
                        (p.AssignmentMode == AssignmentMode.ZusatzAnbieter || p.AssignmentMode == AssignmentMode.StandardAnbieter) &&
                        p.ArtNrType == ArtNrType.MainPriceList && p.OnKisType == OnKisType.Kis)
                    .OrderBy(p => p.Name)
                    .Select(u => new SelectTwoDto<Guid>
                    {
                        Id = u.Id,
                        Name = u.Name
                    });

                if (!string.IsNullOrWhiteSpace(term))
                    query = query.Where(x => x.Name.Contains(term));

                var data = await PagedResult.Create<SelectTwoDto<Guid>>()
                    .WriteLog(PhrasesVm.Phrase(Localizer, OPIMasterdataResource.LadenNichtMoeglich))
                    .SetSource(query)
                    .BuildAsync();

                return data.ToResultDto();
            }
    }
}
