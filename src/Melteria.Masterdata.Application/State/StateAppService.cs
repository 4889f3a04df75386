/*
 * Exposes read, list, create, update and delete operations for states. It hands all data access to
 * a StateManager and turns entities into StateDto through StateMapper. Manager calls return
 * FluentResults: a failure is passed on with its errors, and a success is wrapped in a new Result.
 * Both are then converted to ResultDto. The two list methods start from a queryable of states
 * filtered by country, which the manager supplies, and then count, sort, page or project it.
 */
using FluentResults;
using Melteria.Masterdata.Extensions;
using Melteria.Masterdata.Localization;
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Volo.Abp.Application.Dtos;

namespace Melteria.Masterdata.State;

public class StateAppService : MasterdataAppService<StateGetListDto, StateDto>, IStateAppService
{
    /// <summary>
    /// The manager is resolved through the lazy service provider rather than injected. The
    /// constructor only hands the localizer to the base class.
    /// </summary>
    private StateManager _stateManager => LazyServiceProvider.LazyGetRequiredService<StateManager>();

    protected override string[] ExcludedColumns => ["Id", "CountryId"];

    public StateAppService(IStringLocalizer<MasterdataResource> localizer) : base(localizer)
    {

    }

    public async Task<ResultDto<StateDto>> GetAsync(Guid id)
    {
        var data = await _stateManager.GetAsync(id);
        if (data.IsFailed)
        {
            return Result.Fail<StateDto>(data.Errors).ToResultDto();
        }
        return Result.Ok((StateMapper.ToStateDto(data.Value))).ToResultDto();
    }

    public override async Task<ResultDto<PagedResultDto<StateDto>>> GetListAsync(StateGetListDto input)
    {
        var queryResult = await _stateManager.GetQueryableByCountryIdAsync(input.CountryId, input.StateName);

        var filteredQuery = queryResult.Value;

        // The count is taken before sorting and paging, so TotalCount covers every state that
        // matches the country and name filter, not just the returned page.
        var totalCount = await AsyncExecuter.CountAsync(filteredQuery);
        filteredQuery = filteredQuery.ApplySorting(input.Sorting);
        filteredQuery = filteredQuery.ApplyPaging(input.SkipCount, input.MaxResultCount);

        var list = await AsyncExecuter.ToListAsync(filteredQuery);

        var entityDtos = new PagedResultDto<StateDto>()
        {
            Items = list.Select(x => StateMapper.ToStateDto(x)).ToList(),
            TotalCount = totalCount
        };

        return Result.Ok(entityDtos).ToResultDto();
    }

    public async Task<ResultDto<List<SelectTwoDto<Guid>>>> GetStatesSelectTwoListByCountryIdAsync(Guid countryId)
    {
        // Unlike GetListAsync, this passes null as the name argument instead of a user-supplied
        // state name.
        var queryResult = await _stateManager.GetQueryableByCountryIdAsync(countryId, null);

        var queryable = queryResult.Value;

        // Each state becomes a SelectTwoDto keyed by its Id, with its StateName as the text. The
        // projection is part of the query and is run by EF Core's ToListAsync, not by
        // AsyncExecuter.
        var entityDto = await queryable.Select(t => new SelectTwoDto<Guid>(t.Id) { Text = t.StateName }).ToListAsync();

        return Result.Ok(entityDto).ToResultDto();
    }

    public async Task<ResultDto<StateDto>> CreateAsync(CreateUpdateStateDto input)
    {
        // The new state's id comes from GuidGenerator, and its country id and country name are
        // copied from the input.
        var state = StateEntity.Create(
            GuidGenerator.Create(),
            stateName: input.StateName,
            countryId: input.CountryId,
            countryName: input.CountryName
        );

        var savedEntity = await _stateManager.CreateAsync(state);
        if (savedEntity.IsFailed)
        {
            return Result.Fail<StateDto>(savedEntity.Errors).ToResultDto();
        }

        return Result.Ok((StateMapper.ToStateDto(savedEntity.ValueOrDefault))).ToResultDto();
    }

    public async Task<ResultDto<StateDto>> UpdateAsync(Guid id, CreateUpdateStateDto input)
    {
        var stateResult = await _stateManager.GetAsync(id);
        if (stateResult.IsFailed)
        {
            return Result.Fail<StateDto>(stateResult.Errors).ToResultDto();
        }
        var state = stateResult.Value;

        // Only the state name from the input is applied. The CountryId and CountryName carried by
        // the DTO are not passed on update.
        var savedEntity = await _stateManager.UpdateAsync(
            state: state,
            stateName: input.StateName
        );

        if (savedEntity.IsFailed)
        {
            return Result.Fail<StateDto>(savedEntity.Errors).ToResultDto();
        }

        return Result.Ok((StateMapper.ToStateDto(savedEntity.Value))).ToResultDto();
    }

    public async Task<ResultDto> DeleteAsync(Guid id)
    {
        // The value returned by the manager is not inspected, so success is reported whenever the
        // call completes without throwing.
        await _stateManager.DeleteAsync(id);

        return Result.Ok().ToResultDto();
    }
}
