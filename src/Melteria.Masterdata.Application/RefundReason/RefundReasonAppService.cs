/*
 * Serves refund reasons through the application layer, covering lookup by id, filtered paged
 * listing, creation, text update, a select-list projection and deletion. Every method works
 * directly on the entity repository and converts entities to DTOs with the ToRefundReasonDto
 * extension defined at the bottom. Only the paged listing wraps its output in a ResultDto, while
 * the other methods return plain values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentResults;
using Melteria.Masterdata.Extensions;
using Melteria.Masterdata.Localization;
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Repositories;

namespace Melteria.Masterdata.RefundReason;

public class RefundReasonAppService : MasterdataAppService<RefundReasonGetListDto, RefundReasonDto>,
    IRefundReasonAppService
{
    public RefundReasonAppService(IStringLocalizer<MasterdataResource> localizer) : base(localizer)
    {
    }

    /// <summary>
    /// Resolved through the lazy service provider when first used, rather than injected by the
    /// constructor, which takes only the localizer.
    /// </summary>
    private IRepository<RefundReasonEntity, Guid> _repository =>
        LazyServiceProvider.LazyGetRequiredService<IRepository<RefundReasonEntity, Guid>>();

    public async Task<RefundReasonDto> GetAsync(Guid id)
    {
        var result = await _repository.GetAsync(id);
        return result.ToRefundReasonDto();
    }

    public override async Task<ResultDto<PagedResultDto<RefundReasonDto>>> GetListAsync(RefundReasonGetListDto input)
    {
        // The Text filter applies only when the input holds non-whitespace text, and both sides
        // are trimmed and lowercased, so " Damaged " matches "damaged goods".
        var query = (await _repository.GetQueryableAsync()).WhereIf(!string.IsNullOrWhiteSpace(input.Text),
            x => x.Text.Trim().ToLower().Contains(input.Text.Trim().ToLower()));

        // get filtered query
        var filteredQuery = query;
        // Counting before sorting and paging makes TotalCount cover every filtered row, not just
        // the returned page.
        var totalCount = await AsyncExecuter.CountAsync(filteredQuery);

        // apply sorting 
        filteredQuery = filteredQuery.ApplySorting(input.Sorting);

        // apply pagination
        filteredQuery = filteredQuery.ApplyPaging(input.SkipCount, input.MaxResultCount);
        var queryResult = await AsyncExecuter.ToListAsync(filteredQuery);
        var dtos = new PagedResultDto<RefundReasonDto>
        {
            Items = queryResult.Select(x => x.ToRefundReasonDto()).ToList(),
            TotalCount = totalCount
        };
        return Result.Ok(dtos).ToResultDto();
    }

    public async Task<RefundReasonDto> CreateAsync(CreateUpdateRefundReasonDto input)
    {
        var entity =
            RefundReasonEntity.Create(GuidGenerator.Create(), input.Text);

        var result = await _repository.InsertAsync(entity);
        return result.ToRefundReasonDto();
    }

    public async Task<RefundReasonDto> UpdateAsync(Guid id, CreateUpdateRefundReasonDto input)
    {
        var existing = await _repository.GetAsync(id);
        // The entity's static Update applies the new text to the loaded instance before the
        // repository saves it.
        var entity = RefundReasonEntity.Update(existing, input.Text);

        var result = await _repository.UpdateAsync(entity);
        return result.ToRefundReasonDto();
    }

    public async Task<List<SelectTwoDto<Guid>>> GetSelectTwoListAsync()
    {
        var queryResult = await _repository.GetQueryableAsync();
        // Projects each reason to its id plus Text, with no filter or ordering, for a select-list
        // control.
        var query = queryResult.Select(c => new SelectTwoDto<Guid>(c.Id)
        {
            Text = c.Text,
        });

        return query.ToList();
    }

    public Task DeleteAsync(Guid id)
    {
        return _repository.DeleteAsync(id);
    }
}

public static class RefundReasonMapper
{
    public static RefundReasonDto ToRefundReasonDto(this RefundReasonEntity source)
    {
        return new RefundReasonDto(source.Id,
            source.Text);
    }
}
