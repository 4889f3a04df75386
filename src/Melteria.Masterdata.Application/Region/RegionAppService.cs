/*
 * Serves regions through the application layer, delegating lookup, querying, creation, update and
 * deletion to RegionManager and wrapping each outcome in a ResultDto. Listing and the select-list
 * projection both start from the manager's GetQueryableByCityIdAsync query. Create and Update
 * forward the manager's errors as a failed result instead of throwing. RegionMapper flattens the
 * entity's City, State and Country parts into the flat DTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using FluentResults;
using Melteria.Masterdata.Extensions;
using Melteria.Masterdata.Localization;
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Volo.Abp.Application.Dtos;

namespace Melteria.Masterdata.Region;

public class RegionAppService : MasterdataAppService<RegionGetListDto, RegionDto>, IRegionAppService
{
    private RegionManager _regionManager => LazyServiceProvider.LazyGetRequiredService<RegionManager>();

    /// <summary>
    /// Overrides the base class's excluded column names with the id column and the city, state and
    /// country id columns.
    /// </summary>
    protected override string[] ExcludedColumns => new[] { "Id", "CityId", "StateId", "CountryId" };

    public RegionAppService(IStringLocalizer<MasterdataResource> localizer) : base(localizer)
    {
    }

    public async Task<ResultDto<RegionDto>> GetAsync(Guid id)
    {
        var regionResult = await _regionManager.GetAsync(id);
        // Unlike Create and Update, this reads Value without an IsFailed check, and FluentResults
        // throws when Value is read from a failed result.
        return Result.Ok(regionResult.Value.ToRegionDto()).ToResultDto();
    }

    public override async Task<ResultDto<PagedResultDto<RegionDto>>> GetListAsync(RegionGetListDto input)
    {
        // get filtered query
        var queryResult = await _regionManager.GetQueryableByCityIdAsync(input.CityId, input.RegionName);
        var filteredQuery = queryResult.Value;
        // Counted before sorting and paging so that TotalCount reflects all matching regions, not
        // only this page.
        var totalCount = await AsyncExecuter.CountAsync(filteredQuery);

        // apply sorting 
        filteredQuery = filteredQuery.ApplySorting(input.Sorting);

        // apply pagination
        filteredQuery = filteredQuery.ApplyPaging(input.SkipCount, input.MaxResultCount);

        List<RegionEntity>? regions = await AsyncExecuter.ToListAsync(filteredQuery);
        var dtos = new PagedResultDto<RegionDto>
        {
            Items = regions.Select(x => x.ToRegionDto()).ToList(),
            TotalCount = totalCount,
        };
        return Result.Ok(dtos).ToResultDto();
    }

    public async Task<ResultDto<List<SelectTwoDto<Guid>>>> GetRegionsSelectTwoListByCityIdAsync(Guid cityId)
    {
        // Passes null where GetListAsync passes the requested region name, and returns every
        // projected row without paging.
        var queryResult = await _regionManager.GetQueryableByCityIdAsync(cityId, null);
        var query = queryResult.Value;
        var items = await query.Select(t => new SelectTwoDto<Guid>(t.Id)
        {
            Text = t.RegionName,
        }).ToListAsync();
        return Result.Ok(items).ToResultDto();
    }

    public async Task<ResultDto<RegionDto>> CreateAsync(CreateUpdateRegionDto input)
    {
        var regionEntity = RegionEntity.Create(GuidGenerator.Create(), input.RegionName,
            input.CityId, input.CityName, input.StateId, input.StateName,
            input.CountryId, input.CountryName);

        var resultRegionEntity = await _regionManager.CreateAsync(regionEntity);

        if (resultRegionEntity.IsFailed)
        {
            return Result.Fail<RegionDto>(resultRegionEntity.Errors).ToResultDto();
        }

        // ValueOrDefault is reached only after the IsFailed branch has returned, so here it holds
        // the created entity.
        return Result.Ok(resultRegionEntity.ValueOrDefault.ToRegionDto()).ToResultDto();
    }

    public async Task<ResultDto<RegionDto>> UpdateAsync(Guid id, CreateUpdateRegionDto input)
    {
        var regionEntity = (await _regionManager.GetAsync(id)).Value;

        // Use manager to apply business rules
        var resultRegionEntity = await _regionManager.UpdateAsync(regionEntity, input.RegionName);

        if (resultRegionEntity.IsFailed)
        {
            return Result.Fail<RegionDto>(resultRegionEntity.Errors).ToResultDto();
        }

        return Result.Ok(resultRegionEntity.ValueOrDefault.ToRegionDto()).ToResultDto();
    }

    public async Task<ResultDto> DeleteAsync(Guid id)
    {
        // Returns an empty Ok result once the manager's delete has been awaited.
        await _regionManager.DeleteAsync(id);
        return Result.Ok().ToResultDto();
    }
}

public static class RegionMapper
{
    public static RegionDto ToRegionDto(this RegionEntity source)
    {
        // Reads City, State and Country from the entity, so all three must be present for the
        // mapping to succeed.
        return new RegionDto(source.Id, source.RegionName, source.City.CityId, source.City.CityName, source.State.StateId, source.State.StateName, source.Country.CountryId, source.Country.CountryName);
    }
}
