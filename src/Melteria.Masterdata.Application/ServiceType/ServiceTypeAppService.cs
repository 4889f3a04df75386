/*
 * Exposes reads and writes of service types as ResultDto responses and hands lookup, querying and
 * persistence to ServiceTypeManager, which is resolved on demand. A list request is mapped to
 * filter args, and the filtered query is counted before it is sorted and paged, so the total
 * ignores paging. A separate method projects types into id and text pairs for a select list.
 * Create builds its args inline, while update and the DTO output go through ServiceTypeMapper.
 * Failures from the manager on create and update come back as failed results.
 */
using FluentResults;
using Melteria.Masterdata.Args.ServiceType;
using Melteria.Masterdata.Extensions;
using Melteria.Masterdata.Localization;
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Volo.Abp.Application.Dtos;

namespace Melteria.Masterdata.ServiceType;

public class ServiceTypeAppService : MasterdataAppService<
    ServiceTypeGetListDto,
    ServiceTypeDto>,
    IServiceTypeAppService
{
    /// <summary>
    /// Resolved lazily on each access rather than through the constructor, which takes only the
    /// localizer.
    /// </summary>
    private ServiceTypeManager _serviceTypeManager =>
        LazyServiceProvider.LazyGetRequiredService<ServiceTypeManager>();

    public ServiceTypeAppService(
        IStringLocalizer<MasterdataResource> localizer) : base(localizer)
    {
    }

    public async Task<ResultDto<ServiceTypeDto>> GetAsync(Guid id)
    {
        var result = await _serviceTypeManager.GetAsync(id);
        // In FluentResults, Value throws when the lookup result is failed, so a failed lookup
        // becomes an exception instead of a failed ResultDto.
        var data = result.Value.ToServiceTypeDto();
        return Result.Ok(data).ToResultDto();
    }

    public override async Task<ResultDto<PagedResultDto<ServiceTypeDto>>> GetListAsync(
        ServiceTypeGetListDto input)
    {
        var query = await _serviceTypeManager.CreateFilteredQuery(input.ToServiceTypeCreateFilteredQueryArgs());
        var filteredQuery = query.Value;

        // Counted before sorting and paging so that TotalCount reflects all filtered rows, not
        // just the current page.
        var totalCount = await AsyncExecuter
            .CountAsync(filteredQuery);

        filteredQuery = filteredQuery.ApplySorting(input.Sorting);
        filteredQuery = filteredQuery.ApplyPaging(input.SkipCount, input.MaxResultCount);

        var entities = await AsyncExecuter
            .ToListAsync(filteredQuery);

        var data = new PagedResultDto<ServiceTypeDto>
        {
            Items = [.. entities.Select(x => x.ToServiceTypeDto())],
            TotalCount = totalCount
        };

        return Result.Ok(data).ToResultDto();
    }
    /// <summary>
    /// Returns an id and Name pair for every row the manager's queryable yields, with no filter,
    /// sorting or paging. EF Core translates the Select, so only those two values are loaded.
    /// </summary>
    public async Task<ResultDto<List<SelectTwoDto<Guid>>>> GetServiceTypesSelectTwoListAsync()
    {
        var querytResult = await _serviceTypeManager.GetQueryableAsync();
        var query = querytResult.Value;
        var dtos = await query
                .Select(c => new SelectTwoDto<Guid>(c.Id)
                {
                    Text = c.Name
                })
                .ToListAsync();
        return Result.Ok(dtos).ToResultDto();
    }

    public async Task<ResultDto<ServiceTypeDto>> CreateAsync(CreateUpdateServiceTypeDto input)
    {
        // Create args are built inline here while update goes through ServiceTypeMapper, so a
        // field added to the DTO must be copied in both places.
        var entity = ServiceTypeEntity.Create(new CreateServiceTypeArgs
        {
            Id = GuidGenerator.Create(),
            Code = input.Code,
            Name = input.Name,
            SecondaryLanguageName = input.SecondaryLanguageName,
            Description = input.Description,
            IsActive = input.IsActive
        });
        var result = await _serviceTypeManager.CreateAsync(entity);

        if (result.IsFailed)
        {
            return Result.Fail<ServiceTypeDto>(result.Errors).ToResultDto();
        }
        // ValueOrDefault is read only after the IsFailed check, so it holds the created entity.
        return Result.Ok(result.ValueOrDefault.ToServiceTypeDto()).ToResultDto();
    }

    public async Task<ResultDto<ServiceTypeDto>> UpdateAsync(Guid id, CreateUpdateServiceTypeDto input)
    {
        var entityResult = await _serviceTypeManager.GetAsync(id);
        var entity = entityResult.Value;

        // The entity comes from Value above, which throws when the lookup failed, so the update
        // always has a target.
        var result = await _serviceTypeManager.UpdateAsync(entity, input.ToUpdateServiceTypeArgs());

        if (result.IsFailed)
        {
            return Result.Fail<ServiceTypeDto>(result.Errors).ToResultDto();
        }
        return Result.Ok(result.ValueOrDefault.ToServiceTypeDto()).ToResultDto();
    }

    public async Task<ResultDto> DeleteAsync(Guid id)
    {
        await _serviceTypeManager.DeleteAsync(id);
        return Result.Ok().ToResultDto();
    }
}
