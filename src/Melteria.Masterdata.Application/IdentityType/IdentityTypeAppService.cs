/*
 * Serves identity type queries and changes, delegating data access to IdentityTypeManager and
 * mapping entities to DTOs through the mapper extension methods. Each method wraps its outcome in
 * a ResultDto. Create builds the entity here from args with a new Guid before handing it to the
 * manager. Update first fetches the entity by id, then passes it with args built from the input.
 * Both return the manager's errors as a failed result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentResults;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Melteria.Masterdata.Extensions;
using Melteria.Masterdata.Args.IdentityType;
using Melteria.Shared.Common;
using Melteria.Masterdata.PagedResultToSelectTwo;
using Volo.Abp.Application.Dtos;

namespace Melteria.Masterdata.IdentityType
{
    public class IdentityTypeAppService : MasterdataAppService<IdentityTypeGetListDto, IdentityTypeDto>, IIdentityTypeAppService
    { 

        public IdentityTypeAppService(
            IStringLocalizer<Localization.MasterdataResource> localizer) : base(localizer)
        {

        }

        /// <summary>
        /// Resolved through LazyServiceProvider rather than the constructor, so only the localizer
        /// is injected there.
        /// </summary>
        private IdentityTypeManager _identityTypeManager => LazyServiceProvider.LazyGetRequiredService<IdentityTypeManager>();
    
    public async Task<ResultDto<IdentityTypeDto>> GetAsync(Guid id)
    {
        var result = await _identityTypeManager.GetAsync(id);
        return Result.Ok(IdentityTypeMapper.ToIdentityTypeDto(result.Value)).ToResultDto();
    }
    

    public override async Task<ResultDto<PagedResultDto<IdentityTypeDto>>> GetListAsync(IdentityTypeGetListDto input)
    {
        // The manager returns a result wrapper; Value is the filtered IQueryable, still
        // unexecuted.
        var identityTypeQueryable = (await _identityTypeManager.CreateFilteredQuery(input.ToIdentityTypeCreateFilteredQueryArgs())).Value;

        // Counted before sorting and paging so TotalCount covers every filtered row. For example,
        // 45 matches with SkipCount 20 and MaxResultCount 10 give Items of 10 rows (the 21st to
        // 30th) and TotalCount 45.
        var totalCount = await AsyncExecuter.CountAsync(identityTypeQueryable);

        identityTypeQueryable = identityTypeQueryable
            .ApplySorting(input.Sorting)
            .ApplyPaging(input.SkipCount, input.MaxResultCount);
        // The query runs here, with filter, sort and page applied in the database.
        var identityTypes = await AsyncExecuter.ToListAsync(identityTypeQueryable);

        var result = new PagedResultDto<IdentityTypeDto>();
        result.Items = identityTypes.Select(x => x.ToIdentityTypeDto()).ToList();
        result.TotalCount = totalCount;

        return Result.Ok(result).ToResultDto();
    }

    public async Task<ResultDto<List<SelectTwoDto<Guid>>>> GetIdentityTypesSelectTwoListAsync()
    {
        // Lists every identity type, active or not, sorted by Name, as Id and Text pairs for a
        // dropdown; ToListAsync runs the query through EF Core.
        List<SelectTwoDto<Guid>>? result = await (await _identityTypeManager.GetQueryableAsync()).Value
            .OrderBy(c => c.Name)
            .Select(c => new SelectTwoDto<Guid>(c.Id)
            {
                Text = c.Name,
            }).ToListAsync();

        return Result.Ok(result).ToResultDto();
    }

    public async Task<ResultDto<IdentityTypeDto>> CreateAsync(CreateUpdateIdentityTypeDto input)
    {
        // Map To Args
        var createArgs = new CreateIdentityTypeArgs()
        {
            Id = GuidGenerator.Create(),
            Code = input.Code,
            Name = input.Name,
            SecondaryLanguageName = input.SecondaryLanguageName,
            Description = input.Description,
            IsActive = input.IsActive
        };
        // Create entity
        var identityType = IdentityTypeEntity.Create(createArgs);

        var result = await _identityTypeManager.CreateAsync(identityType);
        if (result.IsFailed)
        {
            // The manager's errors are carried into a failed result typed for the DTO.
            return Result.Fail<IdentityTypeDto>(result.Errors).ToResultDto();
        }
        return Result.Ok(result.ValueOrDefault.ToIdentityTypeDto()).ToResultDto();
    }
    
    public async Task<ResultDto<IdentityTypeDto>> UpdateAsync(Guid id, CreateUpdateIdentityTypeDto input)
    {
        var identityType = await _identityTypeManager.GetAsync(id);

        // Args come from the same input DTO used for create; the id only selects which entity is
        // updated.
        var resultUpdate = await _identityTypeManager.UpdateAsync(identityType.Value, input.ToUpdateIdentityTypeArgs());
        if (resultUpdate.IsFailed)
        {
            return Result.Fail<IdentityTypeDto>(resultUpdate.Errors).ToResultDto();
        }
        return Result.Ok(resultUpdate.ValueOrDefault.ToIdentityTypeDto()).ToResultDto();
    }
    
    public async Task<ResultDto> DeleteAsync(Guid id)
    {
        await _identityTypeManager.DeleteAsync(id);
        return ResultDtoExtensions.ToResultDto(Result.Ok());
    }

    /// <summary>
    /// Picks the active identity type that sorts first by Name; if none is active, FirstOrDefault
    /// yields the default Guid.
    /// </summary>
    public async Task<Guid> GetDefaultIdentityTypeAsync()
    {
        return (await _identityTypeManager.GetQueryableAsync()).Value
            .Where(c => c.IsActive)
            .OrderBy(c => c.Name)
            .Select(c => c.Id)
            .FirstOrDefault();
    }
    }
}
