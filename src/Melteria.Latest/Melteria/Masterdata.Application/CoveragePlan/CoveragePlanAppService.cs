#region (using)

using AbpExt.BranchAuthority;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using FluentResults;
using FluentValidation;
using Melteria.Masterdata.Application.Contracts;
using Melteria.Masterdata.Domain;
using Melteria.Masterdata.Domain.Shared;
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Masterdata.PatientClinicalInfo;
using Melteria.Masterdata.Samples;
using Melteria.Shared.Application.Administrations.DateExtension;
using Melteria.Shared.Common;
using Melteria.Shared.Domain.Shared.Etos.MelteriaMasterdata;
using Melteria.Shared.Domain.Shared.Shared;
using Melteria.Shared.EpsCommon;
using Melteria.Shared.ManageEpsModels.PageSettings;
using Melteria.Shared.Shared;
using Microsoft.Extensions.Localization;
using Melteria.Masterdata;
using Melteria.Masterdata.Localization;
using Melteria.Masterdata.PagedResultToSelect;
using Melteria.Shared.ManageEpsModels.ScrollPagination;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.BlobStoring;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Melteria.Masterdata.ReceptionSettings;
using Volo.Abp.SettingManagement;

#endregion (using)

namespace Melteria.Masterdata.CoveragePlan
{
    public partial class CoveragePlanAppService : ApplicationService, ICoveragePlanAppService
    {
        public async Task<ResultDto<PagedResultSelectDto<SelectTwoDto<Guid>>>> GetCoveragePlanSelectTwoByTermAsync(
            string term)
        {
            var queryable = (await _coveragePlanManager.GetQueryableAsync()).Value;
            queryable = queryable.Where(x => x.Name.Trim().ToLower().Contains(term.Trim().ToLower()));

            var lookupQuery = queryable.Select(x => new SelectTwoDto<Guid>(x.Id)
            {
                Text = x.Name,
                SecondaryText = x.SecondaryLanguageName
            }).ToList();

            var result = new PagedResultSelectDto<SelectTwoDto<Guid>>
            {
                Results = lookupQuery,
                TotalCount = lookupQuery.Count
            };
            return Result.Ok(result).ToResultDto();
        }

        public async Task<ResultDto<PagedResultSelectDto<SelectTwoDto<Guid>>>> GetCoveragePlanSelectTwoByTermAndServiceAsync(Guid providerId, string term, Guid serviceId)
        {
            var coveragePlanResult = await _coveragePlanServiceManager.GetCoveragePlanIdsByServiceIdAsync(serviceId);
            var coveragePlanIds = coveragePlanResult.Value;

            var queryable = (await _coveragePlanManager.GetQueryableAsync()).Value;

            queryable = queryable.Where(x =>
                x.InsuranceProvider.InsuranceProviderId == providerId
                &&
                coveragePlanIds.Contains(x.Id)
                &&
                x.Name.Trim().ToLower().Contains(term.Trim().ToLower()));

            var lookupQuery = queryable.Select(x => new SelectTwoDto<Guid>(x.Id)
            {
                Text = x.Name,
                SecondaryText = x.SecondaryLanguageName
            }).ToList();

            var result = new PagedResultSelectDto<SelectTwoDto<Guid>>
            {
                Results = lookupQuery,
                TotalCount = lookupQuery.Count
            };
            return Result.Ok(result).ToResultDto();
        }

        private async Task<ResultDto<List<CoveragePlanDocumentViewDto>?>> MapToDocumentsViewAsync(List<Guid> ids)
        {
            var queryResult = await _coveragePlanManager.GetQueryableAsync();

            if (!HandleResult(queryResult, out var exception))
                return exception!;

            var result = await queryResult.Value.Where(x => ids.Contains(x.Id))
                .Select(x => new CoveragePlanDocumentViewDto()
                {
                    Id = x.Id,
                    CoveragePlanName = x.Name,
                    CoveragePlanSecondaryName = x.SecondaryLanguageName,
                    InsuranceProviderId = x.InsuranceProvider.InsuranceProviderId,
                    PriceApprovalTemplateId = x.RelativePriceInformation.PriceApprovalTemplateId,
                }).ToListAsync();
            var providerIds = result.Select(x => x.InsuranceProviderId).Distinct().ToList();
            var templateIds = result.Select(x => x.PriceApprovalTemplateId).Distinct().ToList();

            var providerDetailsResult = await _manager.GetQueryable
                .Where(x => providerIds.Contains(x.Id))
                .Select(x => new
                {
                    x.Id,
                    x.Name,
                    x.SecondaryLanguageName
                }).ToListAsync();

            var templateDetailsResult = await _coveragePlanPriceApprovalTemplateManager.GetQueryable.Where(x => templateIds.Contains(x.Id)).Select(x => new
            {
                x.Id,
                x.Name,
                x.SecondaryLanguageName,
            }).ToListAsync();


            foreach (var item in result)
            {



                var provider = providerDetailsResult.FirstOrDefault(x => x.Id == item.InsuranceProviderId);
                var template = templateDetailsResult.FirstOrDefault(x => x.Id == item.PriceApprovalTemplateId);
                item.InsuranceProviderName = provider is not null ? provider.Name : item.InsuranceProviderName;
                item.InsuranceProviderSecondaryName = provider is not null ? provider.SecondaryLanguageName : item.InsuranceProviderSecondaryName;
                item.PriceApprovalTemplateName = template is not null ? template.Name : item.PriceApprovalTemplateName;
                item.PriceApprovalTemplateSecondaryName = template is not null ? template.SecondaryLanguageName : item.PriceApprovalTemplateSecondaryName;

            }


            var coveragePerformingValidationResult =
                await _coveragePlanPerformingValidationPerCoveragePlanManager
                .GetCoveragePlanPerformingValidationPerCoveragePlanDocumentDtoViewByIds([.. ids]);

            if (!HandleResult(coveragePerformingValidationResult, out exception))
                return exception!;


            foreach (var item in result)
            {
                var list = coveragePerformingValidationResult.Value.Where(x => x.CoveragePlanId == item.Id).ToList();
                item.CoveragePlanPerformingValidationViewDto = list;
            }


            var coveragePlanIds = result.Select(x => x.Id).ToList();

            var coveragePlanEditableSettingResult = await _coveragePlanEditableSettingManager.GetCoveragePlanEditableSettingDocumentViewDtoByCoveragePlanIdsAsync(coveragePlanIds);

            if (!HandleResult(coveragePlanEditableSettingResult, out var exceptionOutput))
            {
                return exceptionOutput!;
            }

            foreach (var item in result)
            {
                item.CoveragePlanEditableSettingViewDto = coveragePlanEditableSettingResult.Result;
            }


            return Result.Ok(result).ToResultDto();
        }
    }
}
