/*
 * Exposes main price lists to callers through single and paged reads, a select list, a paged
 * change log, and create, update, activate, deactivate and delete. Every method hands the domain
 * work to MainPriceListManager, which is resolved lazily on first use, and turns its FluentResults
 * outcome into a ResultDto. A failure therefore comes back as the manager's errors rather than as
 * an exception. Both paged reads follow one pattern: the manager supplies a filtered query, which
 * is counted, then sorted and paged, then executed and mapped through MainPriceListMapper.
 */
using FluentResults;
using Melteria.Masterdata.Args.MainPriceList;
using Melteria.Masterdata.Extensions;
using Melteria.Masterdata.Localization;
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;
using Microsoft.Extensions.Localization;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Repositories;

namespace Melteria.Masterdata.MainPriceList;
public class MainPriceListAppService : MasterdataAppService<MainPriceListGetListDto,
                                                          MainPriceListDto>,
                                                          IMainPriceListAppService    
{
    
    private MainPriceListManager _mainPriceListManager => LazyServiceProvider.LazyGetRequiredService<MainPriceListManager>();

    public MainPriceListAppService(IStringLocalizer<MasterdataResource> localizer) : base(localizer)
    {
    }

    public async Task<ResultDto<MainPriceListDto>> GetAsync(Guid id)
    {
        var queryResult = await _mainPriceListManager.GetAsync(id);

        if (queryResult.IsFailed)
        {
            return Result.Fail<MainPriceListDto>(queryResult.Errors).ToResultDto();
        }

        var dto = queryResult.Value.ToMainPriceListDto();

        return Result.Ok(dto).ToResultDto();
    }

    public override async Task<ResultDto<PagedResultDto<MainPriceListDto>>> GetListAsync(MainPriceListGetListDto input)
    {
        var queryResult = await _mainPriceListManager.CreateFilteredQuery(input.Code,
                                                                        input.Name,
                                                                        input.ActiveStatus);

        var filteredQuery = queryResult.Value;

        // Counting before sorting and paging makes TotalCount cover every filtered row: with 45
        // matches, SkipCount 20 and MaxResultCount 10, the page holds rows 21 to 30 while
        // TotalCount stays 45.
        var totalCount = await AsyncExecuter.CountAsync(filteredQuery);

        // Sorting comes before paging so that each skip and take cuts the same ordering.
        filteredQuery = filteredQuery.ApplySorting(input.Sorting);
        filteredQuery = filteredQuery.ApplyPaging(input.SkipCount,
                                                  input.MaxResultCount);
                                                  
        var entities = await AsyncExecuter.ToListAsync(filteredQuery);

        var entityDtos = new PagedResultDto<MainPriceListDto>
        {
            Items = entities.Select(x =>
            {
                var dto = x.ToMainPriceListDto();

                return dto;
            }
            ).ToList(),
            TotalCount = totalCount
        };

        return Result.Ok(entityDtos).ToResultDto();
    }

    /// <summary>
    /// Projects every row of the manager's queryable into an id and text pair, with no paging or
    /// status filter, and runs it with EF Core's ToListAsync.
    /// </summary>
    public async Task<ResultDto<List<SelectTwoDto<Guid>>>> GetMainPriceListsSelectTwoListAsync()
    {
        var queryableResult = await _mainPriceListManager.GetQueryableAsync();

        var selectTwos = await queryableResult.Value.Select(c => new SelectTwoDto<Guid>(c.Id)
        {
            Text = c.Name
        }).ToListAsync();

        return Result.Ok(selectTwos).ToResultDto();
    }

    /// <summary>
    /// Same count, sort and page sequence as GetListAsync, but over the log entries of one price
    /// list.
    /// </summary>
    public async Task<ResultDto<PagedResultDto<MainPriceListLogDto>>> GetMainPriceListLogListAsync(MainPriceListLogGetListDto input)
    {
        var queryableResult = await _mainPriceListManager.GetMainPriceListLogListByMainPriceListIdAsync(input.MainPriceListId);

        var filteredQuery = queryableResult.Value;

        var totalCount = await AsyncExecuter.CountAsync(filteredQuery);

        filteredQuery = filteredQuery.ApplySorting(input.Sorting);
        filteredQuery = filteredQuery.ApplyPaging(input.SkipCount,
                                                  input.MaxResultCount);

        var entities = await AsyncExecuter.ToListAsync(filteredQuery);

        var entityDtos = new PagedResultDto<MainPriceListLogDto>
        {
            Items = entities.Select(x =>
            {
                var dto = x.ToMainPriceListLogDto();

                return dto;
            }
            ).ToList(),
            TotalCount = totalCount
        };

        return Result.Ok(entityDtos).ToResultDto();
    }

    public async Task<ResultDto<MainPriceListDto>> CreateAsync(CreateUpdateMainPriceListDto input)
    {
        // The entity gets a new id from GuidGenerator before the manager is called, so this method
        // fixes the id rather than the store.
        var entity = MainPriceListEntity.Create(new CreateMainPriceListArgs
        {
            Id = GuidGenerator.Create(),
            Code = input.Code,
            Name = input.Name,
            SecondaryLanguageName = input.SecondaryLanguageName,
            Note = input.Note,
            ActiveStatus = input.ActiveStatus
        });

        var createdEntity = await _mainPriceListManager.CreateAsync(entity);

        if (createdEntity.IsFailed)
        {
            return Result.Fail<MainPriceListDto>(createdEntity.Errors).ToResultDto();
        }

        // ValueOrDefault is read only after IsFailed has been ruled out.
        return Result.Ok(createdEntity.ValueOrDefault.ToMainPriceListDto()).ToResultDto();
    }


    public async Task<ResultDto<MainPriceListDto>> UpdateAsync(Guid id, CreateUpdateMainPriceListDto input)
    {
        // The entity is loaded first, so an unknown id fails with the manager's GetAsync errors
        // before any update is tried.
        var entityResult = await _mainPriceListManager.GetAsync(id);

        if (entityResult.IsFailed)
        {
            return Result.Fail<MainPriceListDto>(entityResult.Errors).ToResultDto();
        }

        var entity = entityResult.Value;

        // ActiveStatus from the input is not copied here; the status changes through
        // ActivateMainPriceListAsync and DeactivateMainPriceListAsync.
        var args = new UpdateMainPriceListArgs
        {
            Code = input.Code,
            Name = input.Name,
            SecondaryLanguageName = input.SecondaryLanguageName,
            Note = input.Note,
        };

        var updatedEntity = await _mainPriceListManager.UpdateAsync(entity, args);

        if (updatedEntity.IsFailed)
        {
            return Result.Fail<MainPriceListDto>(updatedEntity.Errors).ToResultDto();
        }

        return Result.Ok(updatedEntity.ValueOrDefault.ToMainPriceListDto()).ToResultDto();
    }

    /// <summary>
    /// Loads the entity and hands it to the manager; either a missing id or a refused deactivation
    /// returns the manager's errors without a value.
    /// </summary>
    public async Task<ResultDto> DeactivateMainPriceListAsync(Guid id)
    {
        var entityResult = await _mainPriceListManager.GetAsync(id);

        if (entityResult.IsFailed)
        {
            return Result.Fail(entityResult.Errors).ToResultDto();
        }

        var entity = entityResult.Value;

        var result = await _mainPriceListManager.DeactivateMainPriceListAsync(entity);

        if (result.IsFailed)
        {
            return Result.Fail(result.Errors).ToResultDto();
        }

        return Result.Ok().ToResultDto();
    }

    /// <summary>
    /// Mirrors DeactivateMainPriceListAsync with the manager's activate call.
    /// </summary>
    public async Task<ResultDto> ActivateMainPriceListAsync(Guid id)
    {
        var entityResult = await _mainPriceListManager.GetAsync(id);

        if (entityResult.IsFailed)
        {
            return Result.Fail(entityResult.Errors).ToResultDto();
        }

        var entity = entityResult.Value;

        var result = await _mainPriceListManager.ActivateMainPriceListAsync(entity);

        if (result.IsFailed)
        {
            return Result.Fail(result.Errors).ToResultDto();
        }

        return Result.Ok().ToResultDto();
    }

    /// <summary>
    /// Passes the id straight to the manager without loading the entity, so the manager's delete
    /// result reports a missing id.
    /// </summary>
    public async Task<ResultDto> DeleteAsync(Guid id)
    {
        var result = await _mainPriceListManager.DeleteAsync(id);

        if (result.IsFailed)
        {
            return Result.Fail(result.Errors).ToResultDto();
        }

        return Result.Ok().ToResultDto();
    }
}
