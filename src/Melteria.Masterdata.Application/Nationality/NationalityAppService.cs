/*
 * Handles nationality reads and writes by delegating to NationalityManager and wrapping the
 * outcomes as ResultDto responses. NationalityMapper turns inputs into argument objects and turns
 * entities back into NationalityDto. Listing gets a filtered query from the manager, then counts,
 * sorts and pages it before materializing it.
 */
namespace Melteria.Masterdata.Nationality;

using System;
using System.Collections.Generic;
using FluentResults;
using Melteria.Masterdata.Args.Nationality;
using Melteria.Masterdata.Extensions;
using Melteria.Masterdata.Localization;
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;
using Microsoft.Extensions.Localization;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Authorization;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;

public class NationalityAppService : MasterdataAppService<NationalityGetListDto, NationalityDto>, INationalityAppService
{
    /// <summary>
    /// Resolved lazily from the service provider on each access instead of being injected through
    /// the constructor.
    /// </summary>
    private NationalityManager _nationalityManager => LazyServiceProvider.LazyGetRequiredService<NationalityManager>();

    public NationalityAppService(IStringLocalizer<MasterdataResource> localizer) : base(localizer)
    {

    }

    public async Task<ResultDto<NationalityDto>> GetAsync(Guid id)
    {
        var result = await _nationalityManager.GetAsync(id);
        return Result.Ok(result.Value.ToNationalityDto()).ToResultDto();
    }


    public override async Task<ResultDto<PagedResultDto<NationalityDto>>> GetListAsync(NationalityGetListDto input)
    {
        // The filter args carry only field filters; sorting and paging are applied below to the
        // returned query.
        var queryResult = await _nationalityManager.CreateFilteredQuery(input.ToNationalityCreateFilteredQueryArgs());
        var query = queryResult.Value;

        // The count runs before sorting and paging, so TotalCount covers every filtered match
        // while Items holds only the requested page.
        var totalCount = await AsyncExecuter.CountAsync(query);

        query = query.ApplySorting(input.Sorting)
            .ApplyPaging(input.SkipCount, input.MaxResultCount);

        var list = await AsyncExecuter.ToListAsync(query);

        var dtos = new PagedResultDto<NationalityDto>
        {
            Items = list.Select(x =>
            {
                return x.ToNationalityDto();
            }).ToList(),
            TotalCount = totalCount,
        };
        return Result.Ok(dtos).ToResultDto();
    }

    public async Task<ResultDto<List<SelectTwoDto<Guid>>>> GetNationalitiesSelectTwoListAsync()
    {
        var queryResult = await _nationalityManager.GetQueryableAsync();
        var queryable = queryResult.Value;

        // Projects only Id and Name inside the query, over all nationalities with no filtering or
        // paging, to feed a select list.
        var result = await queryable.Select(c => new SelectTwoDto<Guid>(c.Id)
        {
            Text = c.Name
        }).ToListAsync();

        return Result.Ok(result).ToResultDto();
    }


    public async Task<ResultDto<NationalityDto>> CreateAsync(CreateUpdateNationalityDto input)
    {
        // The Id comes from GuidGenerator here, so the entity has its key before the manager
        // stores it.
        var createArgs = new CreateNationalityArgs
        {
            Id = GuidGenerator.Create(),
            Code = input.Code,
            Name = input.Name,
            SecondaryLanguageName = input.SecondaryLanguageName,
            Description = input.Description,
            IsActive = input.IsActive,
        };

        var nationality = NationalityEntity.Create(createArgs);

        var createResult = await _nationalityManager.CreateAsync(nationality);

        // Errors from the manager are passed through unchanged; ValueOrDefault is read only after
        // this check.
        if (createResult.IsFailed)
        {
            return Result.Fail<NationalityDto>(createResult.Errors).ToResultDto();
        }

        return Result.Ok(createResult.ValueOrDefault.ToNationalityDto()).ToResultDto();
    }

    public async Task<ResultDto<NationalityDto>> UpdateAsync(Guid id, CreateUpdateNationalityDto input)
    {
        var nationalityResult = await _nationalityManager.GetAsync(id);
        var nationality = nationalityResult.Value;

        // The update args carry no Id; the target is the entity loaded just above.
        var updateNationalityArgs = input.ToUpdateNationalityArgs();

        var updateNationalityResult = await _nationalityManager.UpdateAsync(nationality, updateNationalityArgs);

        if (updateNationalityResult.IsFailed)
        {
            return Result.Fail<NationalityDto>(updateNationalityResult.Errors).ToResultDto();
        }

        return Result.Ok(updateNationalityResult.ValueOrDefault.ToNationalityDto()).ToResultDto();
    }

    public async Task<ResultDto> DeleteAsync(Guid id)
    {
        // Success is reported once the manager's delete completes; nothing returned by that call
        // is inspected.
        await _nationalityManager.DeleteAsync(id);
        return Result.Ok().ToResultDto();
    }
}
