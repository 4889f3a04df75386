/*
 * Serves create, read, update and delete for call sub types, each of which belongs to a call type
 * through CallTypeId. Every method that returns DTOs maps entities with ToDto and then passes the
 * DTOs through FillCallTypeTextAsync. That method fetches the parent call types in one query and
 * copies their Text onto each DTO. Repositories are resolved lazily from the service provider on
 * each property access rather than through the constructor.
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

namespace Melteria.Masterdata.CallCenter
{
    public class CallSubTypeAppService() :
        Volo.Abp.Application.Services.ApplicationService,
        ICallSubTypeAppService
    {
        private IRepository<CallSubType, Guid> _repository =>
            LazyServiceProvider.LazyGetRequiredService<IRepository<CallSubType, Guid>>();

        private IRepository<CallType, Guid> _callTypeRepository =>
            LazyServiceProvider.LazyGetRequiredService<IRepository<CallType, Guid>>();

        public async Task<CallSubTypeDto> GetAsync(Guid id)
        {
            var entity = await _repository.GetAsync(id);
            var dto = ToDto(entity);
            await FillCallTypeTextAsync([dto]);
            return dto;
        }

        public async Task<PagedResultDto<CallSubTypeDto>> GetListAsync(CallSubTypeGetListDto input)
        {
            List<CallSubType> entities;

            // A null or Guid.Empty CallTypeId means no parent filter, so the list covers sub types
            // of all call types.
            var hasParentFilter = input.CallTypeId.HasValue && input.CallTypeId != Guid.Empty;

            var queryable = await _repository.GetQueryableAsync();

            // The text filter is a case-insensitive substring match after trimming both sides, so
            // a filter of " bill " matches "Billing Issue". A null, empty or whitespace filter is
            // skipped.
            var query = queryable
                .WhereIf(hasParentFilter, x => x.CallTypeId == input.CallTypeId)
                .WhereIf(!string.IsNullOrWhiteSpace(input.Filter), x => x.Text.Trim().ToLower().Contains(input.Filter.Trim().ToLower()));

            // Counting before sorting and paging makes totalCount the number of all matching rows,
            // not just the rows on the returned page.
            var totalCount = await AsyncExecuter.CountAsync(query);

            query = query.ApplySorting(input.Sorting)
                .ApplyPaging(input.SkipCount, input.MaxResultCount);

            entities = await AsyncExecuter.ToListAsync(query);

            var dtos = entities.Select(ToDto).ToList();

            await FillCallTypeTextAsync(dtos);

            return new PagedResultDto<CallSubTypeDto>(totalCount, dtos);
        }

        public async Task<List<SelectTwoDto<Guid>>> GetCallSubTypesSelectTwoListAsync(Guid callTypeId)
        {
            var query = await _repository.GetQueryableAsync();

            // Only sub types of the given call type are returned, as Id and Text pairs for a
            // select list, with no call type text lookup and no paging.
            return await query.Where(c => c.CallTypeId == callTypeId)
                .Select(c => new SelectTwoDto<Guid>
                {
                    Id = c.Id,
                    Text = c.Text
                })
                .ToListAsync();
        }

        public async Task<CallSubTypeDto> CreateAsync(CreateUpdateCallSubTypeDto input)
        {
            var entity = new CallSubType(
                GuidGenerator.Create(),
                input.CallTypeId,
                input.Text,
                input.Comment
            );
            var created = await _repository.InsertAsync(entity);
            var dto = ToDto(created);
            await FillCallTypeTextAsync([dto]);
            return dto;
        }

        public async Task<CallSubTypeDto> UpdateAsync(Guid id, CreateUpdateCallSubTypeDto input)
        {
            var entity = await _repository.GetAsync(id);
            // Only text and comment change here; input.CallTypeId is not applied, so a sub type
            // keeps its original call type.
            entity.SetText(input.Text);
            entity.SetComment(input.Comment);

            var updated = await _repository.UpdateAsync(entity);
            var dto = ToDto(updated);
            await FillCallTypeTextAsync([dto]);
            return dto;
        }

        public Task DeleteAsync(Guid id) => _repository.DeleteAsync(id);

        /// <summary>
        /// Loads each distinct parent call type once, so three DTOs under two call types lead to
        /// one query for two ids. A DTO whose call type is not found keeps its CallTypeText
        /// unchanged.
        /// </summary>
        private async Task FillCallTypeTextAsync(List<CallSubTypeDto> dtos)
        {
            if (dtos.Count == 0) return;

            var ids = dtos
                .Select(d => d.CallTypeId)
                .Distinct()
                .ToList();

            var callTypeList = await _callTypeRepository.GetListAsync(x => ids.Contains(x.Id));
            var callTypeMap = callTypeList.ToDictionary(x => x.Id, x => x.Text);

            foreach (var dto in dtos)
            {
                if (callTypeMap.TryGetValue(dto.CallTypeId, out var text))
                {
                    dto.CallTypeText = text;
                }
            }
        }

        private static CallSubTypeDto ToDto(CallSubType e) => new CallSubTypeDto
        {
            Id = e.Id,
            CallTypeId = e.CallTypeId,
            Text = e.Text,
            Comment = e.Comment
        };
    }
}
