/*
 * Application service for provider categories that hands lookups, filtering and persistence to the
 * category manager and turns entities into DTOs wrapped in result objects. The list method builds
 * a filtered query, counts it, then sorts and pages it before mapping rows. Create, update and
 * delete pass the manager's errors through as a failed result.
 */
using FluentResults;
using Melteria.Masterdata.Args.ProviderCategory;
using Melteria.Masterdata.Args.Shared;
using Melteria.Masterdata.Extensions;
using Melteria.Masterdata.Localization;
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;

namespace Melteria.Masterdata.ProviderCategory;

public class ProviderCategoryAppService :
    MasterdataAppService<ProviderCategoryGetListDto, ProviderCategoryDto>,
    IProviderCategoryAppService
{

    /// <summary>
    /// Resolved on demand through the lazy service provider rather than through the constructor.
    /// </summary>
    private ProviderCategoryManager _providerCategoryManager => LazyServiceProvider.LazyGetRequiredService<ProviderCategoryManager>();

    public ProviderCategoryAppService(
        IStringLocalizer<MasterdataResource> localizer) : base(localizer)
    {
    }

    public async Task<ResultDto<ProviderCategoryDto>> GetAsync(Guid id)
    {
        // Reading Value on a failed FluentResults result throws, so a missing id ends in an
        // exception instead of a failed ResultDto.
        var result = (await _providerCategoryManager.GetAsync(id)).Value;
        return Result.Ok(result.ToProviderCategoryDto()).ToResultDto();
    }

    public override async Task<ResultDto<PagedResultDto<ProviderCategoryDto>>> GetListAsync(ProviderCategoryGetListDto input)
    {
        var filteredQuery = (await _providerCategoryManager.CreateFilteredQuery(input.ToProviderCategoryCreateFilteredQueryArgs())).Value;

        // Counted before paging so TotalCount covers every filtered row: with 57 matches and
        // MaxResultCount 10, a page holds 10 items and TotalCount is 57.
        var totalCount = await AsyncExecuter.CountAsync(filteredQuery);

        // Sorting must come before paging, or each page would be cut from an unordered set.
        filteredQuery = filteredQuery.ApplySorting(input.Sorting);
        filteredQuery = filteredQuery.ApplyPaging(input.SkipCount, input.MaxResultCount);

        var data = await AsyncExecuter.ToListAsync(filteredQuery);
        var result = new PagedResultDto<ProviderCategoryDto>
        {
            Items = data.Select(x => x.ToProviderCategoryDto()).ToList(),
            TotalCount = totalCount,
        };

        return Result.Ok(result).ToResultDto();
    }

    public async Task<ResultDto<List<SelectTwoDto<Guid>>>> GetProviderCategoriesSelectTwoListAsync()
    {
        // Every category is returned, unfiltered and unpaged; the projection runs inside the
        // query, so only Id and Name are read.
        var queryable = (await _providerCategoryManager.GetQueryableAsync()).Value;
        var data = await queryable
            .Select(c => new SelectTwoDto<Guid>() { Id = c.Id, Text = c.Name })
            .ToListAsync();
        return Result.Ok(data).ToResultDto();
    }

    public async Task<ResultDto<ProviderCategoryDto>> CreateAsync(CreateUpdateProviderCategoryDto input)
    {
        // The id is generated here and carried in the create args, so the entity already has its
        // key before the manager stores it.
        var entity = ProviderCategoryEntity.Create(input.ToCreateProviderCategoryArgs(GuidGenerator.Create()));
        var result = await _providerCategoryManager.CreateAsync(entity);
        if (result.IsFailed)
        {
            return Result.Fail<ProviderCategoryDto>(result.Errors).ToResultDto();
        }
        return Result.Ok(result.ValueOrDefault.ToProviderCategoryDto()).ToResultDto();
    }

    public async Task<ResultDto<ProviderCategoryDto>> UpdateAsync(Guid id, CreateUpdateProviderCategoryDto input)
    {
        // Same throwing lookup as GetAsync; the manager then applies the new values to this loaded
        // entity.
        var entity = (await _providerCategoryManager.GetAsync(id)).Value;
        var result = await _providerCategoryManager.UpdateAsync(entity, input.ToUpdateProviderCategoryArgs());
        if (result.IsFailed)
        {
            return Result.Fail<ProviderCategoryDto>(result.Errors).ToResultDto();
        }
        return Result.Ok(result.ValueOrDefault.ToProviderCategoryDto()).ToResultDto();
    }

    public async Task<ResultDto> DeleteAsync(Guid id)
    {
        var result = await _providerCategoryManager.DeleteAsync(id);
        if (result.IsFailed)
        {
            return Result.Fail<bool>(result.Errors).ToResultDto();
        }
        return Result.Ok().ToResultDto();
    }

}
