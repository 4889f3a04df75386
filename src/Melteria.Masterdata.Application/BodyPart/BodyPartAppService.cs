/*
 * Serves body-part master data by delegating lookup, filtering and persistence to BodyPartManager
 * and mapping the entities it returns to BodyPartDto through BodyPartMapper. Each method wraps its
 * outcome with ToResultDto. Listing gets a filtered query from the manager, then counts, sorts,
 * pages and runs it here. The select list projects every body part to id and name pairs. Create
 * and update pass manager errors back as failed results instead of mapping a value.
 */
using FluentResults;
using Melteria.Masterdata.Args.BodyPart;
using Melteria.Masterdata.Extensions;
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;

namespace Melteria.Masterdata.BodyPart
{
    public class BodyPartAppService :
        MasterdataAppService
        <
            BodyPartGetListDto,
            BodyPartDto
        >,
        IBodyPartAppService
    {
        /// <summary>
        /// Resolved through ABP's lazy service provider when first read, so the constructor needs
        /// only the localizer for the base class.
        /// </summary>
        private BodyPartManager _bodyPartManager => LazyServiceProvider.LazyGetRequiredService<BodyPartManager>();
        public BodyPartAppService(IStringLocalizer<Localization.MasterdataResource> localizer) : base(localizer)
        {
        }

        public async Task<ResultDto<BodyPartDto>> GetAsync(Guid id)
        {
            var bodyPartResult = await _bodyPartManager.GetAsync(id);
            var bodyPartDto = BodyPartMapper.ToBodyPartDto(bodyPartResult.Value);
            return Result.Ok(bodyPartDto).ToResultDto();
        }

        public override async Task<ResultDto<PagedResultDto<BodyPartDto>>> GetListAsync(BodyPartGetListDto input)
        {
            // Only the filter fields go to the manager; sorting and paging are applied below to
            // the returned IQueryable.
            var createFilteredQueryResult = await _bodyPartManager.CreateFilteredQuery(input.ToBodyPartCreateFilteredQueryArgs());

            var filteredQuery = createFilteredQueryResult.Value;

            // Counted before sorting and paging, so TotalCount is the number of rows matching the
            // filter, not the size of the returned page.
            var totalCount = await AsyncExecuter.CountAsync(filteredQuery);

            filteredQuery = filteredQuery.ApplySorting(input.Sorting);

            filteredQuery = filteredQuery.ApplyPaging(input.SkipCount, input.MaxResultCount);

            var bodyPartEntities = await AsyncExecuter.ToListAsync(filteredQuery);


            var pagedResult = new PagedResultDto<BodyPartDto>
            {
                Items = bodyPartEntities.Select(x => x.ToBodyPartDto()).ToList(),
                TotalCount = totalCount
            };
            return Result.Ok(pagedResult).ToResultDto();
        }

        public async Task<ResultDto<List<SelectTwoDto<Guid>>>> GetBodyPartsSelectTwoListAsync()
        {

            // No filter is applied, so the list holds every body part the manager's queryable
            // exposes, with Name as the display text.
            var query = (await _bodyPartManager.GetQueryableAsync()).Value;
            var result = await query
            .Select(c => new SelectTwoDto<Guid>(c.Id)
            {
                Text = c.Name
            })
            .ToListAsync();

            return Result.Ok(result).ToResultDto();
        }

        public async Task<ResultDto<BodyPartDto>> CreateAsync(CreateUpdateBodyPartDto input)
        {
            // The id is generated here with GuidGenerator before the entity exists, so the entity
            // is created with its final key.
            var createArgs = new CreateBodyPartArgs
            {
                Id = GuidGenerator.Create(),
                Code = input.Code,
                Name = input.Name,
                SecondaryLanguageName = input.SecondaryLanguageName,
                Description = input.Description,
                IsActive = input.IsActive
            };
            var bodyPartEntity = BodyPartEntity.Create(createArgs);
            var createResult = await _bodyPartManager.CreateAsync(bodyPartEntity);

            // On failure the manager's errors are returned unchanged and nothing is mapped;
            // ValueOrDefault below is read only after this check.
            if (createResult.IsFailed)
            {
                return Result.Fail<BodyPartDto>(createResult.Errors).ToResultDto();
            }
            return Result.Ok(createResult.ValueOrDefault.ToBodyPartDto()).ToResultDto();
        }

        public async Task<ResultDto<BodyPartDto>> UpdateAsync(Guid id, CreateUpdateBodyPartDto input)
        {
            // The stored entity is loaded by the id parameter, since the mapped update args carry
            // no id.
            var getResult = await _bodyPartManager.GetAsync(id);
            var bodyPartEntity = getResult.Value!;
            var updateResult = await _bodyPartManager.UpdateAsync(bodyPartEntity, input.ToUpdateBodyPartArgs());

            if (updateResult.IsFailed)
            {
                return Result.Fail<BodyPartDto>(updateResult.Errors).ToResultDto();
            }

            return Result.Ok(updateResult.ValueOrDefault.ToBodyPartDto()).ToResultDto();
        }

        public async Task<ResultDto> DeleteAsync(Guid id)
        {
            // Succeeds with an empty result once the manager's delete has been awaited.
            await _bodyPartManager.DeleteAsync(id);
            return Result.Ok().ToResultDto();
        }
    }
}
