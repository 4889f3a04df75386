/*
 * Coverage-plan service code that serves lookup lists, toggles activation, exports a plan to an
 * Excel file, imports service rows from an uploaded sheet, and builds create and update arguments.
 * Lookups query the coverage plan manager's queryable and wrap the results in ResultDto. Export
 * reads the plan through GetAsync along with its service rows, and the plan's LockSynchronization
 * flag decides the workbook layout. Upload parses the sheet and validates it against services that
 * have an HIS code; only for locked plans does it then merge rows into existing or new
 * coverage-plan-service entities, saved in one bulk call. The create and update argument builders
 * share GetCurrencyDataAsync, which turns a missing currency into a localized failure.
 */
using FluentResults;
using Melteria.Masterdata.Args.CoveragePlan;
using Melteria.Masterdata.CoveragePlanService;
using Melteria.Masterdata.Currency;
using Melteria.Masterdata.Enums;
using Melteria.Masterdata.Localization;
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Masterdata.Provider;
using Melteria.Masterdata.Service;
using Melteria.Shared.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.Content;

namespace Melteria.Masterdata.CoveragePlan;
public partial class CoveragePlanAppService : ApplicationService, ICoveragePlanAppService
{
    /// <summary>
    /// Delegates to GetSelectTwoListByProviderAndServiceAsync, passing providerId and serviceId
    /// unchanged.
    /// </summary>
    public async Task<ResultDto<PagedResultSelectDto<SelectTwoDto<Guid>>>> GetCoveragePlanNamesByServiceIdAsync(Guid providerId, Guid serviceId)
    {
        return await GetSelectTwoListByProviderAndServiceAsync(providerId, serviceId);
    }
    public async Task<ResultDto<PagedResultSelectDto<SelectTwoDto<Guid>>>> GetProviderCoveragePlanNamesForAutoCompleteAsync(Guid providerId, string term)
    {
        // Keeps the given provider's active plans. A null or empty term keeps all of them;
        // otherwise Name must contain the term, so "Gold" matches "Gold Plus".
        IQueryable<CoveragePlanEntity> query = (await _coveragePlanManager.GetQueryableAsync()).Value
            .Where(cp => cp.InsuranceProvider.InsuranceProviderId == providerId && cp.Active
                         && (string.IsNullOrEmpty(term) || cp.Name.Contains(term)));

        // The projection runs inside the query, so only Id and Name are read.
        List<SelectTwoDto<Guid>> names = await query.Select(cp => new SelectTwoDto<Guid>()
        {
            Id = cp.Id,
            Text = cp.Name
        }).ToListAsync();

        PagedResultSelectDto<SelectTwoDto<Guid>> result = new PagedResultSelectDto<SelectTwoDto<Guid>>(names);
        return result.ToResultDto();
    }

    /// <summary>
    /// Filters to the plan with this id and flattens its AllowedBranches. An unknown id yields an
    /// empty list rather than a failure, and AsNoTracking fits because the entities are only read.
    /// </summary>
    public async Task<ResultDto<List<CoveragePlanBranchDto>>> GetCoveragePlanBranchesAsync(Guid coveragePlanId)
    => Result.Ok((await _coveragePlanManager.GetQueryableAsync()).Value
        .AsNoTracking()

        .Where(x => x.Id == coveragePlanId)
        .SelectMany(x => x.AllowedBranches)
        .Select(b => CoveragePlanMapper.ToCoveragePlanBranchDto(b))
        .ToList()).ToResultDto();

    public async Task<ResultDto<CoveragePlanDto>> ToggleCoveragePlanActivationAsync(Guid id, bool isActive)
    {
        // The manager performs the change, and its errors are passed back unchanged.
        Result<CoveragePlanEntity> result = await _coveragePlanManager.ToggleCoveragePlanActivationAsync(id, isActive);
        if (result.IsFailed)
            return Result.Fail<CoveragePlanDto>(result.Errors).ToResultDto();

        return Result.Ok(result.Value.ToCoveragePlanDto()).ToResultDto();
    }

    public async Task<IRemoteStreamContent> ExportCoveragePlanAsync(Guid id)
    {
        // Reuses GetAsync, so a failed lookup becomes a BusinessException whose message joins the
        // errors with commas.
        ResultDto<CoveragePlanDto> coveragePlan = await GetAsync(id);

        if (coveragePlan.IsFailed)
        {
            throw new BusinessException(message: coveragePlan.Errors.JoinAsString(","));
        }

        // Loads the plan's coverage-plan-service rows into memory; both export layouts use them.
        List<CoveragePlanServiceEntity> coveragePlanServiceData = await (await _coveragePlanServiceManager.GetQueryableAsync()).Value.Where(s => s.CoveragePlan.Id == id).ToListAsync();
        // A fresh Guid gives each export its own temp file, so concurrent exports write to
        // different paths.
        var fileName = Path.GetTempPath() + $"{Guid.NewGuid().ToString()}.xlsx";

        // A locked plan is exported with the whole service catalogue beside its own services. An
        // unlocked plan is exported with its price lists instead.
        if (coveragePlan.Value.LockSynchronization)
        {
            var servicesData = await (await _serviceManager.GetQueryableAsync()).Value.Select(x => ServiceMapper.ToExportServiceToExcelDto(x)).ToListAsync();


            CoveragePlanExcelHelper.ExportCoveragePlanListServicesToExcel(
            CoveragePlanMapper.ToCoveragePlanExcelDto(coveragePlan.Value, coveragePlanServiceData),servicesData,
                Localizer, fileName);
        }
        else
        {
            CoveragePlanExcelHelper.ExportCoveragePlanToExcel(CoveragePlanMapper.ToCoveragePlanExcelWithPriceListsDto(coveragePlan.Value, coveragePlanServiceData), Localizer, fileName);
        }

        // DeleteOnClose removes the temp file once the caller disposes the returned stream, and
        // FileShare.None stops others opening it meanwhile. The download is always named
        // data.xlsx.
        var stream = new FileStream(fileName, System.IO.FileMode.Open, FileAccess.Read, FileShare.None, 4096, FileOptions.DeleteOnClose);
        return new RemoteStreamContent(stream, $"data.xlsx");
    }

    public async Task<ResultDto> UploadAsync(IRemoteStreamContent excelSheet)
    {
        // Columns are read by their localized header names, and rows for which IsRowEmpty holds
        // are dropped before validation.
        var excelSheetData = CoveragePlanExcelHelper.ParseCoveragePlanXlsxFile(excelSheet.GetStream(), Localizer, true)
          .Where(r => !IsRowEmpty(r)).ToList();

     
        // existingService stays an unexecuted query: it runs once for ids, once for codes and
        // again for the dictionary below. Only services with an HISCode count as known.
        var existingService = (await _serviceManager.GetQueryableAsync()).Value.Where(s => s.HISCode != null);
        var serviceIds = new HashSet<Guid>(existingService.Select(s => s.Id));
        var codes = new HashSet<string>(existingService.Select(s => s.HISCode));

        // All validation messages are joined by newlines into a single UserFriendlyException, so
        // nothing is written when any row fails.
        var errorMessage = await ValidateExcelDataAsync(excelSheetData, codes, serviceIds);
        if (errorMessage.Any())
        {
            throw new UserFriendlyException(string.Join("\n", errorMessage));
        }

        // Takes the first non-blank plan name found in the sheet. If no row has one, First throws
        // InvalidOperationException.
        var coveragePlanName = excelSheetData.Where(x => !string.IsNullOrWhiteSpace(x[Localizer["CoveragePlanName"]]?.ToString()))
        .Select(x => x[Localizer["CoveragePlanName"]].ToString()).Distinct().First();
        
        var providerName = excelSheetData.Where(x => !string.IsNullOrWhiteSpace(x[Localizer["InsuranceProviderName"]]?.ToString()))
        .Select(x => x[Localizer["InsuranceProviderName"]].ToString()).Distinct().First();

        // The plan is matched by exact name.
        var coveragePlan = await (await _coveragePlanManager.GetQueryableAsync()).Value
        .Where(cp =>
        string.Equals(cp.Name, coveragePlanName)).FirstOrDefaultAsync();

        // For an unlocked plan the upload returns success without writing anything.
        if (!coveragePlan.LockSynchronization)
            return ResultDtoExtensions.ToResultDto(FluentResults.Result.Ok());

        var provider = await (await _providerManager.GetQueryableAsync()).Value.Where(p => string.Equals(p.Name, providerName)).FirstOrDefaultAsync();

        // The keys are service ids, so a row's Id is compared against service ids. For example, a
        // row Id already in this plan is updated; an Id that is a known service but not yet in the
        // plan is created; any other Id is ignored.
        Dictionary<Guid, CoveragePlanServiceEntity> existingCoveragePlanServicesDictionary = await ((await _coveragePlanServiceManager.GetQueryableAsync())).Value.Where(s => s.CoveragePlan.Id == coveragePlan.Id).ToDictionaryAsync(cp => cp.Service.Id, cp => cp);
        var servicesToAddOrUpdate = new ConcurrentBag<CoveragePlanServiceEntity>();

        var existingServiceDictionary = await existingService.ToDictionaryAsync(s => s.Id, s => s);

        // Rows are processed in parallel, and the ConcurrentBag collects results from the worker
        // threads.
        Parallel.ForEach(excelSheetData, row =>
        {
            // The parse result is not checked; a failed parse leaves the default Guid in id.
            Guid.TryParse(row[Localizer["Id"]].ToString(), out var id);
            // An existing plan service takes precedence over creating a new one from the
            // catalogue.
            if (existingCoveragePlanServicesDictionary.TryGetValue(id, out var existingCoveragePlanServiceEntity))
            {
                UpdateCoveragePlanService(existingCoveragePlanServiceEntity, row);
                servicesToAddOrUpdate.Add(existingCoveragePlanServiceEntity);
            }
            else if (existingServiceDictionary.TryGetValue(id, out var serviceEntity))
            {
                var newCoveragePlanService = CreateCoveragePlanService(coveragePlan, serviceEntity, row);
                servicesToAddOrUpdate.Add(newCoveragePlanService);
            }
        });

        // Both updates and additions go in one call with the Add action.
        await _coveragePlanServiceManager.UpdateManyCoveragePlanServicesAsync(coveragePlan.Id, servicesToAddOrUpdate.ToList(), CoveragePlanServiceAction.Add);

        return ResultDtoExtensions.ToResultDto(FluentResults.Result.Ok());
    }

    public async Task<ResultDto<List<CoveragePlanDocumentViewDto>>> GetDocumentsAsync(List<Guid> ids)
    {
        try
        {
            // A null or empty id list is rejected before any query runs.
            if (ids == null || !ids.Any())
            {
                return FluentResults.Result.Fail<List<CoveragePlanDocumentViewDto>>(
                        $"Invalid {nameof(ids)}"
                    )
                    .ToResultDto();
            }

            return await GetCoveragePlanDocumentListAsync(ids);
        }
        catch (Exception ex)
        {
            // ids ?? new() keeps the log call from throwing when ids is null.
            Logger.LogError(ex, "Error getting documents for ids: {as}", string.Join(",", ids ?? new()));
            // The caller gets only a generic error; the exception details go to the log.
            return Result.Fail<List<CoveragePlanDocumentViewDto>>(new Error($"InternalServerError:500")).ToResultDto();
        }
    }


    public async Task<ResultDto<List<SelectTwoDto<Guid>>>> GetProviderCoveragePlansSelectTwoListAsync(Guid providerId)
    {
        // Same filter as the autocomplete without a term, returned as a plain list rather than a
        // paged result.
        List<SelectTwoDto<Guid>> coveragePlanAsSelectTwo = await (await _coveragePlanManager.GetQueryableAsync()).Value
            .Where(x => x.InsuranceProvider.InsuranceProviderId == providerId && x.Active)
            .Select(x => new SelectTwoDto<Guid>()
            {
                Id = x.Id,
                Text = x.Name
            }).ToListAsync();

        return coveragePlanAsSelectTwo.ToResultDto();
    }

    public async Task<ResultDto<Guid?>> GetProviderDefaultCoveragePlanAsync(Guid providerId)
    {
        // Returns the id of an active default plan for the provider, or null when there is none.
        // If several match, FirstOrDefault picks one with no ordering applied.
        return Result.Ok((await _coveragePlanManager.GetQueryableAsync()).Value
            .Where(x => x.Active && x.IsDefault && x.InsuranceProvider.InsuranceProviderId == providerId)
            .Select(x => (Guid?)x.Id)
            .FirstOrDefault())
            .ToResultDto();
    }
    /// <summary>
    /// Delegates to GetSelectTwoListByProviderCategoryAsync with the category id unchanged.
    /// </summary>
    public async Task<ResultDto<PagedResultSelectDto<CoveragePlanValueObjectDto>>> GetCoveragePlanNamesByProviderCategoryIdAsync(Guid providerCategoryId)
    {
        return await GetSelectTwoListByProviderCategoryAsync(providerCategoryId);
    }

    private async Task<Result<CreateCoveragePlanArgs>> GetCreateCoveragePlanArgsAsync(CreateCoveragePlanDto input)
    {
        // The new plan's id comes from GuidGenerator before any lookup runs.
        CreateCoveragePlanArgs args = input.ToCreateCoveragePlanArgs(GuidGenerator.Create());

        // currency
        Result<CreateUpdateCoveragePlanEntityValueObjectArgs> currencyResult = await GetCurrencyDataAsync(input.CurrencyId);
        // A currency failure returns at once, so the provider is not queried.
        if (currencyResult.IsFailed)
        {
            return Result.Fail<CreateCoveragePlanArgs>(currencyResult.Errors);
        }

        args.Currency = currencyResult.Value;

        // Provider
        ProviderEntity? provider = await (await _providerManager.GetQueryableAsync()).Value
            .FirstOrDefaultAsync(c => c.Id == input.ProviderId);

        if (provider is null)
        {
            // Error code 411 is localized with the entity name and the input property name.
            return Result.Fail<CreateCoveragePlanArgs>(Localizer["ErrorCode:Masterdata:411", nameof(ProviderEntity), nameof(input.ProviderId)]);
        }

        args.Provider = new CreateUpdateCoveragePlanEntityValueObjectArgs(provider.Id, provider.Code, provider.Name);
        // The new plan's request and coverage limits are copied from the provider's values.
        args.MaximumRequestLimitPerPatient = provider.MaximumRequestLimitPerPatient;
        args.MaximumCoverageLimitPerRequest = provider.MaximumCoverageLimitPerRequest;
        args.MaximumCoverageLimitPatientPerMonth = provider.MaximumCoverageLimitPatientPerMonth;
        args.MaximumCoverageLimitPatientPerYear = provider.MaximumCoverageLimitPatientPerYear;
        args.MaximumServicesNumber = provider.MaximumServicesNumber;
        return Result.Ok(args);
    }

    private async Task<Result<UpdateCoveragePlanArgs>> GetUpdateCoveragePlanArgsAsync(UpdateCoveragePlanDto input, CoveragePlanEntity entity)
    {
        UpdateCoveragePlanArgs args = input.ToUpdateCoveragePlanArgs();

        // currency
        if (entity.Currency.CurrencyId != input.CurrencyId)
        {
            // The currency is looked up only when it changed; otherwise args.Currency stays as
            // ToUpdateCoveragePlanArgs set it.
            Result<CreateUpdateCoveragePlanEntityValueObjectArgs> currencyResult = await GetCurrencyDataAsync(input.CurrencyId);
            if (currencyResult.IsFailed)
            {
                return Result.Fail<UpdateCoveragePlanArgs>(currencyResult.Errors);
            }

            args.Currency = currencyResult.Value;
        }

        return Result.Ok(args);
    }

    private async Task<Result<CreateUpdateCoveragePlanEntityValueObjectArgs>> GetCurrencyDataAsync(Guid currencyId)
    {
        CurrencyEntity? currency = await (await _currencyManager.GetQueryableAsync())
            .Value.FirstOrDefaultAsync(c => c.Id == currencyId);

        if (currency is null)
        {
            return Result.Fail<CreateUpdateCoveragePlanEntityValueObjectArgs>(Localizer["ErrorCode:Masterdata:411", nameof(CurrencyEntity), nameof(currencyId)]);
        }

        // Copies the currency's id, code and name into the value-object args.
        return Result.Ok(new CreateUpdateCoveragePlanEntityValueObjectArgs(currency.Id, currency.Code, currency.Name));
    }



}
