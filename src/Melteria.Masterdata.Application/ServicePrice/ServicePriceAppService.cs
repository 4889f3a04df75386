/*
 * Exposes reads and writes of service prices as ResultDto responses and hands every lookup, query
 * and persistence step to ServicePriceManager. ServicePriceMapper converts entities to DTOs and
 * requests to manager argument objects. A list request becomes a filtered query, which is counted
 * and then sorted and paged before loading. Create, update and delete return manager failures as
 * failed results. Fetching by id reads the result's Value directly.
 */
using FluentResults;
using Melteria.Masterdata.Extensions;
using Melteria.Masterdata.Localization;
using Melteria.Shared.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Volo.Abp.Application.Dtos;

namespace Melteria.Masterdata.ServicePrice;

public class ServicePriceAppService : MasterdataAppService<
    ServicePriceGetListDto,
    ServicePriceDto>,
    IServicePriceAppService
{
    /// <summary>
    /// The manager is resolved from the lazy service provider on each access rather than injected,
    /// so the constructor needs only the localizer.
    /// </summary>
    private ServicePriceManager _servicePriceManager =>
        LazyServiceProvider.LazyGetRequiredService<ServicePriceManager>();

    protected override string[] ExcludedColumns => ["Id", "CrossTenantId"];

    public ServicePriceAppService(
        IStringLocalizer<MasterdataResource> localizer) : base(localizer)
    {
    }

    public async Task<ResultDto<ServicePriceDto>> GetAsync(Guid id)
    {
        // In FluentResults, Value throws on a failed result, so a failed lookup surfaces as an
        // exception rather than as a failed ResultDto.
        var result = (await _servicePriceManager.GetAsync(id)).Value;
        var data = result.ToServicePriceDto();

        return Result.Ok(data).ToResultDto();
    }

    public override async Task<ResultDto<PagedResultDto<ServicePriceDto>>> GetListAsync(
        ServicePriceGetListDto input)
    {
        var query = await _servicePriceManager.CreateFilteredQuery(input.ToServicePriceCreateFilteredQueryArgs());
        var filteredQuery = query.Value;

        // The count runs before sorting and paging, so TotalCount covers every filtered row; for
        // example, 45 matches with MaxResultCount 10 still report 45.
        var totalCount = await AsyncExecuter
            .CountAsync(filteredQuery);

        filteredQuery = filteredQuery.ApplySorting(input.Sorting);
        filteredQuery = filteredQuery.ApplyPaging(input.SkipCount, input.MaxResultCount);

        var entities = await AsyncExecuter
            .ToListAsync(filteredQuery);

        var data = new PagedResultDto<ServicePriceDto>
        {
            Items = [.. entities.Select(x => x.ToServicePriceDto())],
            TotalCount = totalCount
        };

        return Result.Ok(data).ToResultDto();
    }

    public async Task<ResultDto<ServicePriceDto>> CreateAsync(CreateUpdateServicePriceDto input)
    {
        // The Id is generated here and copied into the create args before the entity reaches the
        // manager.
        var entity = ServicePriceEntity.Create(input.ToCreateServicePriceArgs(GuidGenerator.Create()));
        var result = await _servicePriceManager.CreateAsync(entity);

        if (result.IsFailed)
        {
            return Result.Fail<ServicePriceDto>(result.Errors).ToResultDto();
        }
        // ValueOrDefault is read only after the IsFailed check, so it holds the entity the manager
        // returned.
        return Result.Ok(result.ValueOrDefault.ToServicePriceDto()).ToResultDto();
    }

    public async Task<ResultDto<ServicePriceDto>> UpdateAsync(Guid id, CreateUpdateServicePriceDto input)
    {
        // Value throws if the lookup failed, so UpdateAsync is never called without an entity.
        var entityResult = await _servicePriceManager.GetAsync(id);
        var entity = entityResult.Value;

        var result = await _servicePriceManager
            .UpdateAsync(entity, input.ToUpdateServicePriceArgs());

        if (result.IsFailed)
        {
            return Result.Fail<ServicePriceDto>(result.Errors).ToResultDto();
        }
        return Result.Ok(result.ValueOrDefault.ToServicePriceDto()).ToResultDto();
    }

    public async Task<ResultDto> DeleteAsync(Guid id)
    {
        var result = await _servicePriceManager.DeleteAsync(id);

        if (result.IsFailed)
        {
            // Fail<bool> only carries the manager's errors into the untyped ResultDto response.
            return Result.Fail<bool>(result.Errors).ToResultDto();
        }
        return Result.Ok().ToResultDto();
    }
}
