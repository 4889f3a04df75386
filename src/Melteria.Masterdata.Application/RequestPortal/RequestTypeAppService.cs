/*
 * Serves request types through create, read, update, delete and list calls. Each call hands
 * storage and business rules to the request type manager, then maps the entity to a DTO. The
 * branch service supplies branch names, because the entity holds only a BranchId. Failures from
 * the manager come back as failed ResultDto values carrying the manager's errors rather than as
 * exceptions. A helper also builds the dropdown items for the handler-type enum.
 */
using Melteria.Masterdata.Args.RequestHandlers;
using Melteria.Masterdata.Branch;
using Melteria.Masterdata.Enums;
using Melteria.Masterdata.Extensions;
using Melteria.Masterdata.Localization;
using Melteria.Shared.Common;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Melteria.Masterdata.RequestPortal;

public class RequestTypeAppService(
    IBranchAppService branchAppService,

    IStringLocalizer<MasterdataResource> localizer,
    IRequestTypeManager requestTypeManager) : ApplicationService, IRequestTypeAppService
{
    private readonly IRequestTypeManager _requestTypeManager = requestTypeManager;
    private readonly IStringLocalizer<MasterdataResource> Localizer = localizer;
    private readonly IBranchAppService _branchAppService = branchAppService;

    /// <summary>
    /// The entity gets a fresh Guid from GuidGenerator before it reaches the manager, so the Id is
    /// fixed before anything is saved.
    /// </summary>
    public async Task<ResultDto<RequestTypeDto>> CreateAsync(CreateUpdateRequestTypeHandlerDto input)
    {
        var Entity = RequestTypeHandlerEntity.Create(input.ToCreateRequestTypeArgs(GuidGenerator.Create()));
        // The branch is read here only to put its name on the DTO returned after a successful
        // create.
        var branch = await _branchAppService.GetAsync(input.BranchId);
        var creationResult = await _requestTypeManager.CreateAsync(Entity);

        if (creationResult.IsFailed)
        {
            // The manager's errors are moved into a result typed for RequestTypeDto, so callers
            // get one response shape on success and on failure.
            return FluentResults.Result.Fail<RequestTypeDto>(creationResult.Errors).ToResultDto();
        }

        return FluentResults.Result.Ok(creationResult.ValueOrDefault.ToRequestDto(branch.Value.Name)).ToResultDto();
    }


    public async Task<ResultDto> DeleteAsync(Guid id)
    {
        var result = await _requestTypeManager.DeleteAsync(id);
        if (result.IsFailed)
        {

            // The Fail<bool> wrapper only carries the errors across; on success a result with no
            // value is returned.
            return FluentResults.Result.Fail<bool>(result.Errors).ToResultDto();

        }
        return FluentResults.Result.Ok().ToResultDto();
    }

    public async Task<ResultDto<RequestTypeDto>> GetAsync(Guid id)
    {
        var entity = await _requestTypeManager.GetAsync(id);

        if (entity.IsFailed)
        {
            return FluentResults.Result.Fail<RequestTypeDto>(entity.Errors).ToResultDto();
        }
        // The branch is looked up by the stored entity's BranchId, so it can only happen after the
        // entity load succeeds.
        var branch = await _branchAppService.GetAsync(entity.Value.BranchId);

        return FluentResults.Result.Ok<RequestTypeDto>(entity.Value.ToRequestDto(branch.Value.Name)).ToResultDto();
    }

    public async Task<ResultDto<List<PagedResultToSelectTwo.SelectTwoDto<Guid>>>> GetBranchSelectTwoList()
        => await _branchAppService.GetBranchesSelectTwoListAsync();

    /// <summary>
    /// Builds one item per member of RequestHandlerTypeEnum. For a member whose byte value is 2,
    /// Value is "2" and Text is the localized string under the key "Priority:2".
    /// </summary>
    public List<SelectListItem> GetHadlerTypeSelectTwoList()
    {
        var result = Enum.GetValues(typeof(RequestHandlerTypeEnum))
            .Cast<RequestHandlerTypeEnum>()
            .Select(x => new SelectListItem
            {
                Value = ((byte)x).ToString(),
                Text = Localizer[$"Priority:{(byte)x}"].Value,
            })
            .ToList();
        return result;
    }
    

    public async Task<ResultDto<PagedResultDto<RequestTypeDto>>> GetListAsync(RequestTypeGetListDto input)
    {

        var queryResult = await _requestTypeManager.CreateFilteredQuery(input.ToRequestTypeCreateFilteredQueryArgs());

        var filteredQuery = queryResult.Value;

        // The count is taken before sorting and paging, so TotalCount covers every filtered row
        // and not just the returned page. For example, 57 matches with SkipCount 20 and
        // MaxResultCount 10 give 10 items and a TotalCount of 57.
        var totalCount = await AsyncExecuter.CountAsync(filteredQuery);

        filteredQuery = filteredQuery.ApplySorting(input.Sorting);

        filteredQuery = filteredQuery.ApplyPaging(input.SkipCount, input.MaxResultCount);

        var entities = await AsyncExecuter.ToListAsync(filteredQuery);

        // All branches are fetched once and matched in memory by Id. A request type whose branch
        // is not in the list gets an empty branch name.
        var branches = await _branchAppService.GetBranchesSelectTwoListAsync();
            
        var dtos = new PagedResultDto<RequestTypeDto>
        {
            Items = entities.Select(x => x.ToRequestDto(branches.Value.FirstOrDefault(m => m.Id == x.BranchId)?.Text ?? string.Empty)).ToList(),
            TotalCount = totalCount
        };

        return FluentResults.Result.Ok(dtos).ToResultDto();

    }

    public async Task<ResultDto<RequestTypeDto>> UpdateAsync(Guid id, CreateUpdateRequestTypeHandlerDto input)
    {
        var entity = await _requestTypeManager.GetAsync(id);

        if (entity.IsFailed)
        {

            return FluentResults.Result.Fail<RequestTypeDto>(entity.Errors).ToResultDto();

        }

        var updateEntity = entity.Value;


        // The changes come from the input DTO's values, applied to the entity loaded above.
        var updatedEntity = await _requestTypeManager.Update(updateEntity, input.ToUpdateRequestTypeArgs());



        if (updatedEntity.IsFailed)
        {
            return FluentResults.Result.Fail<RequestTypeDto>(updatedEntity.Errors).ToResultDto();

        }
        // The branch name is taken from input.BranchId, the branch the update asked for.
        var branch = await _branchAppService.GetAsync(input.BranchId);
        return FluentResults.Result.Ok(updatedEntity.Value.ToRequestDto(branch.Value.Name)).ToResultDto();
    }
}
