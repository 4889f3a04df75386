/*
 * Application service for countries offering single lookup, a filtered paged list, a select-list
 * of id and name, and create, update and delete, all routed through CountryManager and returned as
 * FluentResults results converted with ToResultDto. Unlike the classification service, filtering
 * and updating here take only the country name rather than an argument object.
 */
using Melteria.Masterdata.Extensions;
using Melteria.Masterdata.Localization;
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Volo.Abp.Application.Dtos;

namespace Melteria.Masterdata.Country;

public class CountryAppService(IStringLocalizer<MasterdataResource> localizer) :
    MasterdataAppService<CountryGetListDto, CountryDto>(localizer), ICountryAppService
{
    private CountryManager _countryManager => LazyServiceProvider.LazyGetRequiredService<CountryManager>();

    public async Task<ResultDto<CountryDto>> GetAsync(Guid id)
    {
        var result = await _countryManager.GetAsync(id);
        // Builds the DTO inline from Id and CountryName, the same two fields ToCountryDto copies.
        return FluentResults.Result.Ok(new CountryDto(result.Value.Id, result.Value.CountryName)).ToResultDto();
    }

    public override async Task<ResultDto<PagedResultDto<CountryDto>>> GetListAsync(CountryGetListDto input)
    {
        var query = await _countryManager.CreateFilteredQuery(input.CountryName);
        var filteredQuery = query.Value;
        // The count comes from the name-filtered query before sorting and paging, so TotalCount
        // reports all matches, not just the returned page.
        var totalCount = await AsyncExecuter.CountAsync(filteredQuery);

        filteredQuery = filteredQuery.ApplySorting(input.Sorting);
        filteredQuery = filteredQuery.ApplyPaging(input.SkipCount, input.MaxResultCount);

        var items = await AsyncExecuter.ToListAsync(filteredQuery);
        var result = new PagedResultDto<CountryDto>
        {
            Items = items.Select(x => x.ToCountryDto()).ToList(),
            TotalCount = totalCount
        };
        return FluentResults.Result.Ok(result).ToResultDto();
    }

    public async Task<ResultDto<List<SelectTwoDto<Guid>>>> GetCountriesSelectTwoList()
    {
        var queryResult = await _countryManager.GetQueryableAsync();
        // Every country is returned, with Id as the option's value and CountryName as its text.
        var resultList = await queryResult.Value
            .Select(c => new SelectTwoDto<Guid>(c.Id) { Text = c.CountryName }).ToListAsync();
        return FluentResults.Result.Ok(resultList).ToResultDto();
    }


    public async Task<ResultDto<CountryDto>> CreateAsync(CreateUpdateCountryDto input)
    {
        // The id is generated before creation so the entity has it when the manager stores it; a
        // failed create returns the manager's errors.
        var country = CountryEntity.Create(GuidGenerator.Create(), input.CountryName);
        var result = await _countryManager.CreateAsync(country);
        if (result.IsFailed)
        {
            return FluentResults.Result.Fail<CountryDto>(result.Errors).ToResultDto();
        }

        return FluentResults.Result.Ok(result.ValueOrDefault.ToCountryDto()).ToResultDto();
    }

    public async Task<ResultDto<CountryDto>> UpdateAsync(Guid id, CreateUpdateCountryDto input)
    {
        var country = (await _countryManager.GetAsync(id)).Value;
        // The existing entity is loaded first because the manager updates an entity instance,
        // receiving only the new name.
        var result = await _countryManager.UpdateAsync(country, input.CountryName);
        if (result.IsFailed)
        {
            return FluentResults.Result.Fail<CountryDto>(result.Errors).ToResultDto();
        }

        return FluentResults.Result.Ok(result.ValueOrDefault.ToCountryDto()).ToResultDto();
    }

    public async Task<ResultDto> DeleteAsync(Guid id)
    {
        await _countryManager.DeleteAsync(id);
        return FluentResults.Result.Ok().ToResultDto();
    }
}
