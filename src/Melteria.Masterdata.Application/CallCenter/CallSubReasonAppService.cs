/*
 * Provides create, read, update, delete, paged listing and a dropdown list for call sub-reasons,
 * each of which belongs to a parent call reason. Each method that returns a DTO first maps the
 * entity with ToDto and then passes the DTOs to FillCallReasonTextAsync. That method loads the
 * parents in one query and copies their text onto the DTOs. Both repositories are resolved through
 * the lazy service provider instead of being injected by the constructor.
 */
using Melteria.Masterdata.Extensions;
using Melteria.Masterdata.CallCenter;
using Melteria.Masterdata.PagedResultToSelectTwo;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Volo.Abp;
using System.Collections.Generic;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.BlobStoring;

namespace Melteria.Masterdata.CallCenter
{
    public class CallSubReasonAppService : ApplicationService, ICallSubReasonAppService
    {
        private IRepository<CallSubReason, Guid> _repository => LazyServiceProvider.LazyGetRequiredService<IRepository<CallSubReason, Guid>>();

        private IRepository<CallReason, Guid> _callReasonRepository => LazyServiceProvider.LazyGetRequiredService<IRepository<CallReason, Guid>>();

        public async Task<CallSubReasonDto> GetAsync(Guid id)
        {
            var entity = await _repository.GetAsync(id);
            var dto = ToDto(entity);
            await FillCallReasonTextAsync(new List<CallSubReasonDto> { dto });
            return dto;
        }

        public async Task<PagedResultDto<CallSubReasonDto>> GetListAsync(CallSubReasonGetListDto input)
        {
            List<CallSubReason> items;
            // A null CallReasonId and Guid.Empty both mean no parent filter, so the list then
            // covers sub-reasons of every call reason.
            var hasParentFilter = input.CallReasonId != null && input.CallReasonId != Guid.Empty;

            // The text filter trims and lower-cases both sides, so a filter of " Bill " matches
            // the text "Billing issue".
            var query = (await _repository.GetQueryableAsync())
                .WhereIf(hasParentFilter, x => x.CallReasonId == input.CallReasonId)
                .WhereIf(!string.IsNullOrWhiteSpace(input.Filter),
                    x => x.Text.Trim().ToLower().Contains(input.Filter.Trim().ToLower()));

            // The count is taken before sorting and paging, so totalCount covers every filtered
            // row and not just the returned page.
            var totalCount = await AsyncExecuter.CountAsync(query);
            query = query
                .ApplySorting(input.Sorting)
                .ApplyPaging(input.SkipCount, input.MaxResultCount);
            items = await AsyncExecuter.ToListAsync(query);

            var dtos = items.Select(ToDto).ToList();
            await FillCallReasonTextAsync(dtos);
            return new PagedResultDto<CallSubReasonDto>(totalCount, dtos);
        }

        /// <summary>
        /// Returns id and text pairs for one parent without paging; an id with no sub-reasons gives
        /// an empty list.
        /// </summary>
        public async Task<List<SelectTwoDto<Guid>>> GetCallSubReasonsSelectTwoListAsync(Guid callReasonId)
        {
            var query = (await _repository.GetQueryableAsync())
                .Where(x => x.CallReasonId == callReasonId);

            return await query
                .Select(c => new SelectTwoDto<Guid>
                {
                    Id = c.Id,
                    Text = c.Text
                })
                .ToListAsync();
        }

        public async Task<CallSubReasonDto> CreateAsync(CreateUpdateCallSubReasonDto input)
        {
            // The parent is set only here; UpdateAsync changes the text and comment but never
            // CallReasonId.
            var entity = new CallSubReason(GuidGenerator.Create(), input.CallReasonId, input.Text, input.Comment);

            var inserted = await _repository.InsertAsync(entity);
            var dto = ToDto(inserted);
            await FillCallReasonTextAsync(new List<CallSubReasonDto> { dto });
            return dto;
        }

        public async Task<CallSubReasonDto> UpdateAsync(Guid id, CreateUpdateCallSubReasonDto input)
        {
            var entity = await _repository.GetAsync(id);
            entity.SetText(input.Text);
            entity.SetComment(input.Comment);

            var updated = await _repository.UpdateAsync(entity);
            var dto = ToDto(updated);
            await FillCallReasonTextAsync(new List<CallSubReasonDto> { dto });
            return dto;
        }

        public Task DeleteAsync(Guid id) => _repository.DeleteAsync(id);

        private async Task FillCallReasonTextAsync(List<CallSubReasonDto> dtos)
        {
            // Returning early skips the parent query when the list is empty, for example when a
            // page is past the end.
            if (dtos.Count == 0)
            {
                return;
            }

            // Distinct means ten sub-reasons that share one parent put a single id in the query.
            var ids = dtos.Select(d => d.CallReasonId).Distinct().ToList();
            var parents = await _callReasonRepository
                .GetListAsync(x => ids.Contains(x.Id));

            var parentTextById = parents.ToDictionary(x => x.Id, x => x.Text);

            foreach (var dto in dtos)
            {
                // A DTO whose parent is not found keeps CallReasonText unset, and no exception is
                // raised.
                if (parentTextById.TryGetValue(dto.CallReasonId, out var text))
                {
                    dto.CallReasonText = text;
                }
            }
        }

        /// <summary>
        /// CallReasonText is not set here because it is filled in afterwards by
        /// FillCallReasonTextAsync.
        /// </summary>
        private static CallSubReasonDto ToDto(CallSubReason e) => new()
        {
            Id = e.Id,
            CallReasonId = e.CallReasonId,
            Text = e.Text,
            Comment = e.Comment
        };
    }
}
