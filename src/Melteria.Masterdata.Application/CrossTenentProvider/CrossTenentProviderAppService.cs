/*
 * Exposes cross-tenant provider records as application-service operations that return ResultDto
 * responses. Each call gets CrossTenentProviderManager lazily, turns incoming DTOs into manager
 * args with the mapper extension methods, and maps returned entities back to
 * CrossTenentProviderDto. Create, update and delete return manager failures as a failed ResultDto
 * that carries the manager's errors. Reads and listings wrap their data in a successful result.
 */
using FluentResults;
using Melteria.Shared.Common;
using Melteria.Masterdata;
using Melteria.Masterdata.Extensions;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Melteria.Masterdata.CrossTenentProvider;
public class CrossTenentProviderAppService : ApplicationService, ICrossTenentProviderAppService
{
    /// <summary>
    /// The manager comes from ABP's lazy service provider rather than constructor injection, so it
    /// is resolved on first use.
    /// </summary>
    private CrossTenentProviderManager _crossTenentProviderManager =>
        LazyServiceProvider.LazyGetRequiredService<CrossTenentProviderManager>();
    public async Task<ResultDto<CrossTenentProviderDto>> GetAsync(Guid id)
    {
        var result = await _crossTenentProviderManager.GetAsync(id);

        var dto = result.Value.ToCrossTenentProviderDto();

        return Result.Ok(dto).ToResultDto();
    }

    public async Task<ResultDto<PagedResultDto<CrossTenentProviderDto>>> GetListAsync(CrossTenentProviderGetListDto input)
    {
        var queryResult = await _crossTenentProviderManager.CreateFilteredQuery(input.ToCrossTenentProviderCreateFilteredQueryArgs());

        var filteredQuery = queryResult.Value;

        // Counting happens before sorting and paging, so TotalCount covers every filtered row. For
        // example, with 45 matches, SkipCount 20 and MaxResultCount 10, TotalCount is 45 and Items
        // holds rows 21 to 30.
        var totalCount = await AsyncExecuter.CountAsync(filteredQuery);

        filteredQuery = filteredQuery.ApplySorting(input.Sorting).ApplyPaging(input.SkipCount, input.MaxResultCount);

        var result = await AsyncExecuter.ToListAsync(filteredQuery);

        var pagedResult = new PagedResultDto<CrossTenentProviderDto>();
        pagedResult.Items = result.Select(x => x.ToCrossTenentProviderDto()).ToList();
        pagedResult.TotalCount = totalCount;

        return Result.Ok(pagedResult).ToResultDto();
    }

    public async Task<ResultDto<CrossTenentProviderDto>> CreateAsync(CreateUpdateCrossTenentProviderDto input)
    {
        // ABP's GuidGenerator supplies the new Id, and the entity is fully built before the
        // manager sees it.
        var entity = CrossTenentProviderEntity.Create(input.ToCreateCrossTenentProviderArgs(GuidGenerator.Create()));

        var createResult = await _crossTenentProviderManager.CreateAsync(entity);

        if (createResult.IsFailed)
        {
            return Result.Fail<CrossTenentProviderDto>(createResult.Errors).ToResultDto();
        }

        // This line runs only on success, so ValueOrDefault holds the entity the manager returned.
        return Result.Ok(createResult.ValueOrDefault.ToCrossTenentProviderDto()).ToResultDto();
    }

    public async Task<ResultDto<CrossTenentProviderDto>> UpdateAsync(Guid id, CreateUpdateCrossTenentProviderDto input)
    {
        var result = await _crossTenentProviderManager.GetAsync(id);

        var entity = result.Value;

        // The route id alone picks the record, because the update args carry no Id.
        var resultUpdate = await _crossTenentProviderManager.UpdateAsync(entity, input.ToUpdateCrossTenentProviderArgs());

        if (resultUpdate.IsFailed)
        {
            return Result.Fail<CrossTenentProviderDto>(resultUpdate.Errors).ToResultDto();
        }

        return Result.Ok(resultUpdate.ValueOrDefault.ToCrossTenentProviderDto()).ToResultDto();

    }

    public async Task<ResultDto> DeleteAsync(Guid id)
    {
      var deleteResult = await _crossTenentProviderManager.DeleteAsync(id);

        if (deleteResult.IsFailed)
        {
            // The bool type argument only gives the failed result a type to carry the errors in.
            return Result.Fail<bool>(deleteResult.Errors).ToResultDto();
        }

        return Result.Ok().ToResultDto();
    }
}
