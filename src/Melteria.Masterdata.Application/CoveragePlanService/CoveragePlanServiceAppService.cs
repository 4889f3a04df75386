/*
 * Exposes coverage-plan-to-service link records as application operations, converting between DTOs
 * and entities through CoveragePlanServiceMapper and wrapping every outcome in a ResultDto built
 * from a FluentResults result. Reads go through the link manager's lookup or its queryable.
 * Creation first resolves the coverage plan and the service through their own managers, so the new
 * entity is built from value-object args taken from both. Manager failures are handed back as
 * result errors rather than thrown. Paged listing filters, counts, sorts and then pages, in that
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using FluentResults;
using Melteria.Masterdata.CoveragePlan;
using Melteria.Masterdata.Extensions;
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Masterdata.Service;
using Melteria.Shared.Common;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Melteria.Masterdata.CoveragePlanService;

/// <summary>
/// The primary constructor takes nothing; the managers below are fetched from LazyServiceProvider
/// when first used rather than injected at construction.
/// </summary>
public class CoveragePlanServiceAppService(

) : ApplicationService, ICoveragePlanServiceAppService
{
    private CoveragePlanManager _coveragePlanManager => LazyServiceProvider.LazyGetRequiredService<CoveragePlanManager>();
    private CoveragePlanServiceManager _coveragePlanServiceManager => LazyServiceProvider.LazyGetRequiredService<CoveragePlanServiceManager>();
    private ServiceManager _serviceManager => LazyServiceProvider.LazyGetRequiredService<ServiceManager>();


    public async Task<ResultDto<CoveragePlanServiceDto>> GetAsync(Guid id)
    {
        var result = await _coveragePlanServiceManager.GetAsync(id);
        return result.IsFailed ? Result.Fail<CoveragePlanServiceDto>(result.Errors).ToResultDto() : Result.Ok(CoveragePlanServiceMapper.ToCoveragePlanServiceDto(result.Value)).ToResultDto();
    }
    public async Task<ResultDto<CoveragePlanServiceDto>> GetByServiceAndCoveragePlanIdAsync(Guid serviceId , Guid coveraegPlanId)
    {
        // Takes the first link whose service and coverage plan both match. If none exists, the
        // pattern match fails and a localized error keyed "ErrorCode:Masterdata:411" with the
        // arguments "CoveragePlanService" and "ServiceId" is returned instead.
        Result<CoveragePlanServiceEntity> result = await (await _coveragePlanServiceManager.GetQueryableAsync()).Value.FirstOrDefaultAsync(x => x.Service.Id == serviceId && x.CoveragePlan.Id == coveraegPlanId) is { } entity
            ? entity
            : Result.Fail<CoveragePlanServiceEntity>(L["ErrorCode:Masterdata:411", "CoveragePlanService", "ServiceId"]);
        return result.IsFailed ? Result.Fail<CoveragePlanServiceDto>(result.Errors).ToResultDto() : Result.Ok(CoveragePlanServiceMapper.ToCoveragePlanServiceDto(result.Value)).ToResultDto();
    }
    public async Task<ResultDto<CoveragePlanServiceDto>> CreateAsync(CreateUpdateCoveragePlanServiceDto input)
    {
        // The new id is generated and the input mapped before either lookup, so both happen even
        // when a lookup later fails.
        var args = CoveragePlanServiceMapper.ToCreateCoveragePlanServiceArgs(input, GuidGenerator.Create());
        // The coverage plan must exist; on failure the method returns before the service is looked
        // up.
        var coveragePlanResult = await _coveragePlanManager.GetAsync(input.CoveragePlanId);
        if (coveragePlanResult.IsFailed)
            return Result.Fail<CoveragePlanServiceDto>(coveragePlanResult.Errors).ToResultDto();
        args.CoveragePlan = CoveragePlanServiceMapper.ToCreateCoveragePlanValueObjectArgs(coveragePlanResult.Value);

        var serviceResult = await _serviceManager.GetAsync(input.ServiceId);
        if (serviceResult.IsFailed)
            return Result.Fail<CoveragePlanServiceDto>(serviceResult.Errors).ToResultDto();
        args.Service = CoveragePlanServiceMapper.ToCreateUpdateCoveragePlanServiceValueObjectArgs(serviceResult.Value);

        // The entity is built only after both value-object args are set on args.
        var coveragePlanServiceEntity = CoveragePlanServiceEntity.Create(args);
        var result = await _coveragePlanServiceManager.CreateAsync(coveragePlanServiceEntity);
        // ValueOrDefault is read only on the success branch, where a value is present.
        return result.IsFailed ? Result.Fail<CoveragePlanServiceDto>(result.Errors).ToResultDto() : Result.Ok(CoveragePlanServiceMapper.ToCoveragePlanServiceDto(result.ValueOrDefault)).ToResultDto();
    }
    /// <summary>
    /// Creates items one by one through CreateAsync and stops at the first failure, returning its
    /// errors; items created earlier in the loop are not undone here. An empty list returns
    /// success.
    /// </summary>
    public async Task<ResultDto> CreateManyAsync(List<CreateUpdateCoveragePlanServiceDto> input)
    {
        foreach (var item in input)
        {
            var result = await CreateAsync(item);
            if (result.IsFailed)
                return Result.Fail(result.Errors).ToResultDto();
        }
        return Result.Ok().ToResultDto();
    }

    /// <summary>
    /// Success carries no value; on failure the manager's errors are wrapped in a
    /// Result&lt;bool&gt; before conversion.
    /// </summary>
    public async Task<ResultDto> UpdateCoveragePlanSyncProperityAsync(List<Guid> ids, bool enableSync)
    {
        var reuslt = await _coveragePlanServiceManager.UpdateCoveragePlanSyncAsync(ids, enableSync);
        return reuslt.IsFailed ? Result.Fail<bool>(reuslt.Errors).ToResultDto() : Result.Ok().ToResultDto();
    }
    public async Task<ResultDto<CoveragePlanServiceDto>> UpdateAsync(Guid id, CreateUpdateCoveragePlanServiceDto input)
    {
        // The record must exist before the input is mapped and applied to it.
        var findResult = await _coveragePlanServiceManager.GetAsync(id);
        if (findResult.IsFailed)
            return Result.Fail<CoveragePlanServiceDto>(findResult.Errors).ToResultDto();

        var args = CoveragePlanServiceMapper.ToUpdateCoveragePlanServiceArgs(input);
        var result = await _coveragePlanServiceManager.UpdateAsync(findResult.Value, args);
        return result.IsFailed ? Result.Fail<CoveragePlanServiceDto>(result.Errors).ToResultDto() : Result.Ok(CoveragePlanServiceMapper.ToCoveragePlanServiceDto(result.ValueOrDefault)).ToResultDto();
    }
    /// <summary>
    /// Returns the create/update input shape rather than the read DTO.
    /// </summary>
    public async Task<ResultDto<CreateUpdateCoveragePlanServiceDto>> GetForUpdateAsync(Guid id)
    {
        var result = await _coveragePlanServiceManager.GetAsync(id);
        return result.IsFailed ? Result.Fail<CreateUpdateCoveragePlanServiceDto>(result.Errors).ToResultDto() : Result.Ok(CoveragePlanServiceMapper.ToUpdateCoveragePlanServiceDto(result.Value)).ToResultDto();
    }
    /// <summary>
    /// The coverage plan id is passed along with the link ids, and the array is turned into a list
    /// for the manager.
    /// </summary>
    public async Task<ResultDto> DeleteManyAsync(Guid coveragePlanId ,Guid[] ids)
    {
        var result = await _coveragePlanServiceManager.DeleteManyAsync(coveragePlanId ,ids.ToList());
        return result.IsFailed ? Result.Fail<bool>(result.Errors).ToResultDto() : Result.Ok().ToResultDto();
    }
    /// <summary>
    /// Rewrites client sort names into entity navigation paths, matching whole words without regard
    /// to case; for example "serviceName desc" becomes "Service.Name desc". Null or empty input
    /// comes back unchanged, and other field names are left as they are.
    /// </summary>
    private static string MapSortingFieldsToEntityProperties(string sorting)
    {
        if (string.IsNullOrEmpty(sorting))
            return sorting;
        return Regex.Replace(sorting, @"\b(serviceCode|serviceName|requireLTRT)\b", match => match.Value.ToLower() switch
        {
            "servicecode" => "Service.Code",
            "servicename" => "Service.Name",
            "requireltrt" => "Service.RequireLTRT",
            _ => match.Value
        }, RegexOptions.IgnoreCase);
    }
    public async Task<ResultDto<PagedResultDto<CoveragePlanServiceDto>>> GetListAsync(CoveragePlanServiceGetListDto input)
    {
        var query = (await _coveragePlanServiceManager.CreateFilteredQuery(input.CoveragePlanId , input.ServiceIds , input.Name ,input.LockSynchronization,input.Code)).Value;
        // Counted before sorting and paging, so TotalCount is the full filtered count and not just
        // the page size.
        var totalCount = await AsyncExecuter.CountAsync(query);
        var mappedSorting = MapSortingFieldsToEntityProperties(input.Sorting);

        // Sorting comes before paging so that each page is cut from an ordered sequence.
        query = query.ApplySorting(mappedSorting);
        query = query.ApplyPaging(input.SkipCount, input.MaxResultCount);

        var entities  = await AsyncExecuter.ToListAsync(query);
        var response =  new PagedResultDto<CoveragePlanServiceDto>
        {
            Items = entities.Select(x => CoveragePlanServiceMapper.ToCoveragePlanServiceDto(x)).ToList(),
            TotalCount = totalCount
        };
        return Result.Ok(response).ToResultDto();
    }
    public async Task<ResultDto<List<SelectTwoDto<Guid>>>> GetSelectListByCoveragePlanIdAsync(Guid coveragePlanId)
    {
        // The plan is loaded both to confirm it exists and to read ForceUseOfProviderServiceCode
        // for the labels.
        var coveragePlan = await _coveragePlanManager.GetAsync(coveragePlanId);
        if (coveragePlan.IsFailed)
            return Result.Fail<List<SelectTwoDto<Guid>>>(coveragePlan.Errors).ToResultDto();
        var query = (await _coveragePlanServiceManager.GetQueryableAsync()).Value
        .Where(x => x.CoveragePlan.Id == coveragePlanId);

        // Values are Service ids, not link ids. With the plan flag set, the label is the provider
        // service code, falling back to the service name when the code is null; otherwise it is
        // always the service name.
        var result = await query.Select(c => new SelectTwoDto<Guid>(c.Service.Id)
        {
            Text = coveragePlan.Value.ForceUseOfProviderServiceCode ? c.ProviderServiceCode ?? c.Service.Name : c.Service.Name
        }).ToListAsync();

        return Result.Ok(result).ToResultDto();
    }
    /// <summary>
    /// Takes the same filters as GetListAsync but passes no code filter and applies no sorting or
    /// paging, so every match is loaded.
    /// </summary>
    [Microsoft.AspNetCore.Mvc.Route("api/app/coverage-plan-service/all")]
    public async Task<ResultDto<List<CoveragePlanServiceDto>>> GetAllAsync(CoveragePlanServiceGetListDto input)
        => Result.Ok(
                (await _coveragePlanServiceManager.CreateFilteredQuery(
                    input.CoveragePlanId, 
                    input.ServiceIds , 
                    input.Name ,
                    input.LockSynchronization,
                    null)).Value
                    .Select(cs => CoveragePlanServiceMapper.ToCoveragePlanServiceDto(cs)).ToList()).ToResultDto();
    /// <summary>
    /// True when at least one link joins the given plan and service.
    /// </summary>
    public async Task<ResultDto<bool>> IsServiceExistForCoveragePlanAsync(Guid coveragePlanId, Guid serviceId) =>
       Result.Ok(await (await _coveragePlanServiceManager.GetQueryableAsync()).Value.AnyAsync(c => c.CoveragePlan.Id == coveragePlanId && c.Service.Id == serviceId)).ToResultDto();
    public async Task<ResultDto<PagedResultSelectDto<SelectTwoDto<Guid>>>> GetNamesForAutoCompleteByCoveragePlanIdAsync(Guid coveragePlanId, string term)
    {
        // A null term becomes empty, and Contains("") matches every service in the plan.
        term ??= string.Empty;
        // The match ignores case and surrounding spaces, on either the service name or a non-blank
        // secondary-language name.
        var query = (await _coveragePlanServiceManager.GetQueryableAsync()).Value
             .Where(x => x.CoveragePlan.Id == coveragePlanId && (x.Service.Name.Trim().ToLower().Contains(term.Trim().ToLower())
                                                               || (!string.IsNullOrWhiteSpace(x.Service.SecondaryLanguageName) && x.Service.SecondaryLanguageName.Trim().ToLower().Contains(term.Trim().ToLower()))));

        // Values here are link ids (c.Id), unlike GetSelectListByCoveragePlanIdAsync. The text is
        // always the primary name, even when only the secondary name matched.
        var results = query.Select(c => new SelectTwoDto<Guid>(c.Id)
        {
            Text = c.Service.Name
        }).ToList();
        // There is no paging, so TotalCount equals the number of results returned.
        var response = new PagedResultSelectDto<SelectTwoDto<Guid>>()
        {
            Results = results,
            TotalCount = results.Count
        };
        return Result.Ok(response).ToResultDto();
    }
}
