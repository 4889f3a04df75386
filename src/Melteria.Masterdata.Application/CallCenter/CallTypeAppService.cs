/*
 * Serves create, read, update and delete for call types, mapping entities to DTOs through ToDto.
 * Listing filters by text, counts the matches, then sorts and pages. Deletion first publishes a
 * CallTypeDeletingEto on the local event bus, which DeleteCallSubTypesOnCallTypeDeletingHandler
 * handles by deleting the sub types under that call type. Only then is the call type itself
 * removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melteria.Masterdata.CallCenter.Application.Contracts;
using Melteria.Masterdata.Extensions;
using Melteria.Masterdata.PagedResultToSelectTwo;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Local;

namespace Melteria.Masterdata.CallCenter
{
    public class CallTypeAppService() :
        Volo.Abp.Application.Services.ApplicationService,
        ICallTypeAppService
    {
        private IRepository<CallType, Guid> _repository =>
            LazyServiceProvider.LazyGetRequiredService<IRepository<CallType, Guid>>();

        private ILocalEventBus _localEventBus =>
            LazyServiceProvider.LazyGetRequiredService<ILocalEventBus>();

        public async Task<CallTypeDto> GetAsync(Guid id)
        {
            var entity = await _repository.GetAsync(id);
            return ToDto(entity);
        }

        public async Task<PagedResultDto<CallTypeDto>> GetListAsync(CallTypeGetListDto input)
        {
            List<CallType> entities;

            var queryable = await _repository.GetQueryableAsync();

            // Matches the same way as the sub type list, with a trimmed, lower-cased substring
            // search that is skipped when the filter is null or whitespace.
            var query = queryable
                .WhereIf(!string.IsNullOrWhiteSpace(input.Filter), x => x.Text.Trim().ToLower().Contains(input.Filter.Trim().ToLower()));

            // The count is taken before paging so the total covers every filtered row.
            var totalCount = await AsyncExecuter.CountAsync(query);

            query = query.ApplySorting(input.Sorting)
                .ApplyPaging(input.SkipCount, input.MaxResultCount);

            entities = await AsyncExecuter.ToListAsync(query);

            var dtos = entities.Select(ToDto).ToList();

            return new PagedResultDto<CallTypeDto>(totalCount, dtos);
        }

        public async Task<List<SelectTwoDto<Guid>>> GetCallTypesSelectTwoListAsync()
        {
            var query = await _repository.GetQueryableAsync();

            // Returns every call type, unfiltered and unpaged, as Id and Text pairs for a select
            // list.
            return await query
                .Select(c => new SelectTwoDto<Guid>
                {
                    Id = c.Id,
                    Text = c.Text
                })
                .ToListAsync();
        }

        public async Task<CallTypeDto> CreateAsync(CreateUpdateCallTypeDto input)
        {
            var entity = new CallType(
                GuidGenerator.Create(),
                input.Text,
                input.Comment
            );
            var created = await _repository.InsertAsync(entity);
            return ToDto(created);
        }

        public async Task<CallTypeDto> UpdateAsync(Guid id, CreateUpdateCallTypeDto input)
        {
            var entity = await _repository.GetAsync(id);
            // Text and comment are the only fields the update touches.
            entity.SetText(input.Text);
            entity.SetComment(input.Comment);

            var updated = await _repository.UpdateAsync(entity);
            return ToDto(updated);
        }

        public async Task DeleteAsync(Guid id)
        {
            // The event is awaited before the delete, so the sub types are removed while their
            // call type still exists; swapping the two calls would delete the parent first.
            await _localEventBus.PublishAsync(new CallTypeDeletingEto(id));
            await _repository.DeleteAsync(id);
        }

        private static CallTypeDto ToDto(CallType e) => new CallTypeDto
        {
            Id = e.Id,
            Text = e.Text,
            Comment = e.Comment,
        };
    }
}
