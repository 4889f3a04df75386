/*
 * Exposes create, read, update, delete, paged-list and dropdown-list operations for cancel
 * reasons, mapping entities with ToCancelReasonDto. Each reason carries two flags, one for orders
 * and one for reservations. Both list methods use a boolean to choose which flag must be true.
 * Creation and update go through static factory methods on CancelReasonEntity, and deletion goes
 * straight to the repository.
 */
using Melteria.Masterdata.CancelReason;
using Melteria.Masterdata.Extensions;
using Melteria.Masterdata.PagedResultToSelectTwo;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace Melteria.Masterdata.CancelReason
{
    public class CancelReasonAppService : ApplicationService, ICancelReasonAppService
    {
        private IRepository<CancelReasonEntity, Guid> _repository => LazyServiceProvider.LazyGetRequiredService<IRepository<CancelReasonEntity, Guid>>();

        public async Task<CancelReasonDto> GetAsync(Guid id)
        {
            var entity = await _repository.GetAsync(id);
            return entity.ToCancelReasonDto();
        }

        public async Task<PagedResultDto<CancelReasonDto>> GetListAsync(CancelReasonGetListDto input)
        {
            var cancelReasons = await _repository.GetQueryableAsync();
            // IsOrder picks the flag: true keeps reasons with AvaliableInOrder set, false keeps
            // those with AvaliableInReservation; a reason with both flags appears in either list.
            var query = cancelReasons
                .Where(x => input.IsOrder ? x.AvaliableInOrder : x.AvaliableInReservation);
            // Counting before sorting and paging keeps the total at the number of flag matches,
            // not the page size.
            var totalCount = await AsyncExecuter.CountAsync(query);
            query = query
                .ApplySorting(input.Sorting)
                .ApplyPaging(input.SkipCount, input.MaxResultCount);
            
            var entities = await query.ToListAsync();
            var dtos = entities.Select(x => x.ToCancelReasonDto()).ToList();
            return new PagedResultDto<CancelReasonDto>(totalCount: totalCount, items: dtos);
        }

        public async Task<CancelReasonDto> CreateAsync(CreateUpdateCancelReasonDto input)
        {
            var entity = CancelReasonEntity.Create(GuidGenerator.Create(), input.Text, input.AvaliableInOrder, input.AvaliableInReservation);
            var createdEntity = await _repository.InsertAsync(entity);
            return createdEntity.ToCancelReasonDto();
        }

        public async Task<CancelReasonDto> UpdateAsync(Guid id, CreateUpdateCancelReasonDto input)
        {
            // The stored entity is loaded first, which throws for an unknown id, and then passed
            // to Update with the new text and flags.
            var entity = CancelReasonEntity.Update(await _repository.GetAsync(id), input.Text, input.AvaliableInOrder, input.AvaliableInReservation);
            var updatedEntity = await _repository.UpdateAsync(entity);
            return updatedEntity.ToCancelReasonDto();
        }

        /// <summary>
        /// Applies the same flag selection as GetListAsync but returns all matches unpaged, as id
        /// and text pairs.
        /// </summary>
        public async Task<List<SelectTwoDto<Guid>>> GetSelectTwoListAsync(bool isOrder)
        {
            var cancelReasons = await _repository.GetQueryableAsync();
            return cancelReasons
                .Where(x => isOrder ? x.AvaliableInOrder : x.AvaliableInReservation)
                .Select(x => new SelectTwoDto<Guid>(x.Id) { Text = x.Text })  
                .ToList();
        }


        /// <summary>
        /// Deletes by id only, without publishing any event.
        /// </summary>
        public Task DeleteAsync(Guid id)
        {
            return _repository.DeleteAsync(id);
        }
    }
}
