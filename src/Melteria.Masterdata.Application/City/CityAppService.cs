/*
 * Serves city lookups, paged lists, dropdown items and create, update and delete calls by
 * delegating to CityManager and wrapping its FluentResults outcomes in ResultDto. Reads take a
 * queryable from the manager and run it through AsyncExecuter or EF Core, while writes build or
 * load an entity, hand it to the manager, and either pass failure errors through unchanged or map
 * the saved entity with ToCityDto. The manager is resolved lazily through the ABP lazy service
 * provider.
 */
using FluentResults;
using Melteria.Masterdata.Extensions;
using Melteria.Masterdata.Localization;
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Volo.Abp.Application.Dtos;

namespace Melteria.Masterdata.City;

public class CityAppService : MasterdataAppService<CityGetListDto, CityDto>, ICityAppService
{
    private CityManager _cityManager => LazyServiceProvider.LazyGetRequiredService<CityManager>();
    
    public CityAppService(IStringLocalizer<MasterdataResource> localizer)
        : base(localizer)
    {
    }

    public async Task<ResultDto<CityDto>> GetAsync(Guid id)
    {
        // Value is read without checking IsFailed, so a failed lookup surfaces as a FluentResults
        // exception rather than as a failed ResultDto.
        var result = await _cityManager.GetAsync(id);
        return FluentResults.Result.Ok(result.Value
            .ToCityDto()).ToResultDto();
    }

    protected override string[] ExcludedColumns => [nameof(CityEntity.Id), nameof(CityEntity.StateId), nameof(CityEntity.CountryId)];

    public override async Task<ResultDto<PagedResultDto<CityDto>>> GetListAsync(CityGetListDto input)
    {
        var filteredQuery = (await _cityManager.GetQueryableByStateIdAsync(input.StateId, input.CityName)).Value;
        // The count runs before sorting and paging, so TotalCount covers every match. For example,
        // with 45 matches, SkipCount 20 and MaxResultCount 10, the result has TotalCount 45 and 10
        // items, rows 21 to 30.
        var totalCount = await AsyncExecuter.CountAsync(filteredQuery);
        filteredQuery = filteredQuery.ApplySorting(input.Sorting);
        filteredQuery = filteredQuery.ApplyPaging(input.SkipCount, input.MaxResultCount);
        var queryResult = await AsyncExecuter.ToListAsync(filteredQuery);
        var result = new PagedResultDto<CityDto>
        {
            Items = queryResult
                .Select(x => x.ToCityDto())
                .ToList(),
            TotalCount = totalCount
        };
        return Result.Ok(result).ToResultDto();
    }

    public async Task<ResultDto<List<SelectTwoDto<Guid>>>> GetCitiesSelectTwoListByStateIdAsync(Guid stateId)
    {
        var query = (await _cityManager.GetQueryableByStateIdAsync(stateId)).Value;
        // The projection runs in the database, so only Id and CityName are read for each dropdown
        // item.
        var result = await query.Select(t => new SelectTwoDto<Guid>(t.Id)
        {
            Text = t.CityName,
        }).ToListAsync();
        
        return Result.Ok(result).ToResultDto();
    }
    
    public async Task<ResultDto<CityDto>> CreateAsync(CreateUpdateCityDto input)
    {
        // The state and country names are stored exactly as the caller sent them; they are not
        // looked up from the ids.
        var entity = CityEntity.Create(
            GuidGenerator.Create(),
            input.CityName,
            input.StateId,
            input.StateName,
            input.CountryId,
            input.CountryName);

        var result = await _cityManager.CreateAsync(entity);
        if (result.IsFailed)
        {
            return Result.Fail<CityDto>(result.Errors).ToResultDto();
        }

        return Result.Ok(result.ValueOrDefault.ToCityDto()).ToResultDto();
    }

    public async Task<ResultDto<CityDto>> UpdateAsync(Guid id, CreateUpdateCityDto input)
    {
        // Only CityName is passed on to the manager, so the state and country fields in the input
        // are ignored during an update.
        var entity = (await _cityManager.GetAsync(id)).Value;
        var result = await _cityManager.UpdateAsync(entity, input.CityName);
        if (result.IsFailed)
        {
            return Result.Fail<CityDto>(result.Errors).ToResultDto();
        }

        return Result.Ok(result.Value.ToCityDto()).ToResultDto();
    }

    public async Task<ResultDto> DeleteAsync(Guid id)
    {
        // The manager's outcome is not inspected, and the method returns success after the call
        // completes.
        await _cityManager.DeleteAsync(id);

        return Result.Ok().ToResultDto();
    }
}
