/*
 * Exposes create, read, update, delete, paged-list and dropdown-list operations for call reasons
 * over an ABP repository, mapping each entity through ToDto. The repository and local event bus
 * are resolved lazily on first use. Listing filters first, counts, then sorts and pages, so the
 * total reflects every match rather than the current page. Deleting publishes
 * CallReasonDeletingEto so the sub reason handler can remove dependent records.
 */
using Melteria.Masterdata.Extensions;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melteria.Masterdata.PagedResultToSelectTwo;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Local;

namespace Melteria.Masterdata.CallCenter
{
    public class CallReasonAppService : ApplicationService, ICallReasonAppService
    {
        private IRepository<CallReason, Guid> _repository => LazyServiceProvider.LazyGetRequiredService<IRepository<CallReason, Guid>>();
        private ILocalEventBus _localEventBus => LazyServiceProvider.LazyGetRequiredService<ILocalEventBus>();

        /// <summary>
        /// The repository GetAsync throws when no entity has this id, so a missing id surfaces as
        /// an error rather than a null DTO.
        /// </summary>
        public async Task<CallReasonDto> GetAsync(Guid id)
        {
            var entity = await _repository.GetAsync(id);
            return ToDto(entity);
        }

        public async Task<PagedResultDto<CallReasonDto>> GetListAsync(CallReasonGetListDto input)
        {
            var queryable = await _repository.GetQueryableAsync();
            // The filter is trimmed and lowercased on both sides, so " Billing " matches "Late
            // billing"; a null or whitespace filter adds no condition.
            var query = queryable
                .WhereIf(!string.IsNullOrWhiteSpace(input.Filter), x => x.Text.Trim().ToLower().Contains(input.Filter.Trim().ToLower()));
            // The count runs before sorting and paging, so with 25 matches and MaxResultCount 10
            // the result still reports 25.
            var totalCount = await AsyncExecuter.CountAsync(query);
            query = query
                .ApplySorting(input.Sorting)
                .ApplyPaging(input.SkipCount, input.MaxResultCount);
            var entities = await AsyncExecuter.ToListAsync(query);
            return new PagedResultDto<CallReasonDto>(
                totalCount,
                entities.Select(ToDto).ToList()
            );
        }
        /// <summary>
        /// Returns every call reason unfiltered and unpaged, projected in the query to id and text
        /// pairs for a select control.
        /// </summary>
        public async Task<List<SelectTwoDto<Guid>>> GetCallReasonsSelectTwoListAsync()
        {
            var callReasons = await _repository.GetQueryableAsync();

            return await callReasons
                .Select(x => new SelectTwoDto<Guid>(x.Id) { Text = x.Text })
                .ToListAsync();
        }
        public async Task<CallReasonDto> CreateAsync(CreateUpdateCallReasonDto input)
        {
            // A fresh id comes from GuidGenerator, so any id the client might send is ignored.
            var entity = new CallReason(GuidGenerator.Create(), input.Text, input.Comment);

            var createdEntity = await _repository.InsertAsync(entity);
            return ToDto(createdEntity);
        }

        public async Task<CallReasonDto> UpdateAsync(Guid id, CreateUpdateCallReasonDto input)
        {
            var entity = await _repository.GetAsync(id);

            // Both setters run on the loaded entity, so each update overwrites text and comment
            // together, including with null values.
            entity.SetText(input.Text);
            entity.SetComment(input.Comment);

            var updatedEntity = await _repository.UpdateAsync(entity);
            return ToDto(updatedEntity);
        }

        public async Task DeleteAsync(Guid id)
        {
            // The event carries only the id and is published before the repository delete is
            // requested.
            await _localEventBus.PublishAsync(new CallReasonDeletingEto(id));
            await _repository.DeleteAsync(id);
        }

        private static CallReasonDto ToDto(CallReason e)
        {
            return new CallReasonDto
            {
                Id = e.Id,
                Text = e.Text,
                Comment = e.Comment
            };
        }

    }
}
