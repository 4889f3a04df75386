/*
 * Exposes create, read, update, delete, paged search and a SelectTwo option list for discount
 * reasons over a Guid-keyed repository, turning entities into DTOs with the DiscountReasonMapper
 * extension after each read or write.
 */
using Melteria.Masterdata.Extensions;
using Melteria.Masterdata.PagedResultToSelectTwo;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace Melteria.Masterdata.DiscountReason;

public class DiscountReasonAppService : ApplicationService, IDiscountReasonAppService
{
    /// <summary>
    /// Resolved through the lazy service provider each time it is used, instead of being injected
    /// in a constructor.
    /// </summary>
    private IRepository<DiscountReasonEntity, Guid> _repository =>
        LazyServiceProvider.LazyGetRequiredService<IRepository<DiscountReasonEntity, Guid>>();
    
    public async Task<DiscountReasonDto> GetAsync(Guid id)
    {
        var entity = await _repository.GetAsync(id);
        return entity.ToDiscountReasonDto();
    }

    /// <summary>
    /// The filter is a case-insensitive substring match on trimmed text: an input of " promo "
    /// matches a stored "Summer PROMO", and a blank filter returns all rows.
    /// </summary>
    public async Task<PagedResultDto<DiscountReasonDto>> GetListAsync(DiscountReasonGetListDto input)
    {
        var query = await _repository.GetQueryableAsync();

        var filteredQuery = query
            .WhereIf(!string.IsNullOrWhiteSpace(input.Text), x => x.Text.Trim().ToLower().Contains(input.Text.Trim().ToLower()));

        // Counting happens before sorting and paging, so TotalCount covers every filtered row and
        // not just the returned page.
        var totalCount = await AsyncExecuter.CountAsync(filteredQuery);

        filteredQuery = filteredQuery.ApplySorting(input.Sorting);
        filteredQuery = filteredQuery.ApplyPaging(input.SkipCount, input.MaxResultCount);
        var entities = await AsyncExecuter.ToListAsync(filteredQuery);

        return new PagedResultDto<DiscountReasonDto>
        {
            Items = entities.Select(x => x.ToDiscountReasonDto()).ToList(),
            TotalCount = totalCount
        };
    }
    
    public async Task<DiscountReasonDto> CreateAsync(CreateUpdateDiscountReasonDto input)
    {
        var entity = DiscountReasonEntity.Create(
            GuidGenerator.Create(),
            input.Text
        );

        var result = await _repository.InsertAsync(entity);
        return result.ToDiscountReasonDto();
    }

    public async Task<DiscountReasonDto> UpdateAsync(Guid id, CreateUpdateDiscountReasonDto input)
    {
        var existing = await _repository.GetAsync(id);
        // Update works on the entity loaded above, so an unknown id fails at that load before any
        // change is made.
        var updated = DiscountReasonEntity.Update(
            existing,
            input.Text
        );

        var result = await _repository.UpdateAsync(updated);
        return result.ToDiscountReasonDto();
    }

    public async Task<List<SelectTwoDto<Guid>>> GetSelectTwoListAsync()
    {
        // Returns every discount reason as an option, with no filtering or paging.
        var entities = await _repository.GetQueryableAsync();
        return entities.Select(c => new SelectTwoDto<Guid>(c.Id) { Text = c.Text }).ToList();
    }

    public async Task DeleteAsync(Guid id)
    {
        await _repository.DeleteAsync(id);
    }
}

public static class DiscountReasonMapper
{
    public static DiscountReasonDto ToDiscountReasonDto(this DiscountReasonEntity source)
    {
        return new DiscountReasonDto(
            source.Id,
            source.Text
        );
    }
}
