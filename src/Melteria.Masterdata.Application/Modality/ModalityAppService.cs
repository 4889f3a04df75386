/*
 * Exposes modality reads, writes, a select list, an Excel export and questioner cleanup,
 * delegating storage to ModalityManager and wrapping FluentResults outcomes as ResultDto. Create
 * and update first look up the referenced branch, room and modality group through their own
 * managers and copy each one's id, code and name into ModalityValueObjectArgs. If a reference
 * can't be found, they return a localized failure before the manager is called. Export reuses
 * GetListAsync with the page limits lifted, writes a temporary xlsx and streams it back.
 */
using FluentResults;
using Melteria.Masterdata.Args.Modality;
using Melteria.Masterdata.Branch;
using Melteria.Masterdata.Extensions;
using Melteria.Masterdata.Localization;
using Melteria.Masterdata.ModalityGroup;
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Masterdata.Room;
using Melteria.Masterdata.Service;
using Melteria.Shared.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Content;

namespace Melteria.Masterdata.Modality;

public class ModalityAppService : MasterdataAppService<ModalityGetListDto, ModalityDto>, IModalityAppService
{
    /// <summary>
    /// These managers are resolved through LazyServiceProvider when accessed rather than injected,
    /// so the constructor only takes the localizer.
    /// </summary>
    private ModalityManager _modalityManager => LazyServiceProvider.LazyGetRequiredService<ModalityManager>();
    private BranchManager _branchManager => LazyServiceProvider.LazyGetRequiredService<BranchManager>();
    private RoomManager _roomManager => LazyServiceProvider.LazyGetRequiredService<RoomManager>();
    private ServiceManager _serviceManager => LazyServiceProvider.LazyGetRequiredService<ServiceManager>();
    private ModalityGroupManager _modalityGroupManager => LazyServiceProvider.LazyGetRequiredService<ModalityGroupManager>();


    public ModalityAppService(IStringLocalizer<MasterdataResource> localizer) : base(localizer)
    {
    }

    public async Task<ResultDto<ModalityDto>> GetAsync(Guid id)
    {
        // Value is read without checking IsFailed, so a failed lookup surfaces as the exception
        // FluentResults throws from Value, not as a failed ResultDto.
        var modality = await _modalityManager.GetAsync(id);
        return Result.Ok(ModalityMapper.ToModalityDto(modality.Value)).ToResultDto();
    }

    public override async Task<ResultDto<PagedResultDto<ModalityDto>>> GetListAsync(ModalityGetListDto input)
    {
        var modalityQuery = await _modalityManager.CreateFilteredQuery(input.ToModalityCreateFilteredQueryArgs());
        var filteredQuery = modalityQuery.Value;

        // The count is taken before sorting and paging, so TotalCount covers every match. For
        // example, 250 matches with SkipCount 20 and MaxResultCount 10 give 10 items and
        // TotalCount 250.
        var totalCount = await AsyncExecuter.CountAsync(filteredQuery);
        filteredQuery = filteredQuery.ApplySorting(input.Sorting);
        filteredQuery = filteredQuery.ApplyPaging(input.SkipCount, input.MaxResultCount);

        var modalities = await AsyncExecuter.ToListAsync(filteredQuery);
        var result = new PagedResultDto<ModalityDto>
        {
            Items = modalities.Select(x => x.ToModalityDto()).ToList(),
            TotalCount = totalCount
        };

        return Result.Ok(result).ToResultDto();
    }

    public async Task<ResultDto<List<SelectTwoDto<Guid>>>> GetModalitiesSelectTwoListAsync()
    {
        // Projects every modality to id and name inside the query, with no filtering, so only
        // those two columns are materialized.
        return Result.Ok(await (await _modalityManager.GetQueryableAsync()).Value
                .Select(c => new SelectTwoDto<Guid>(c.Id) { Text = c.Name }).ToListAsync())
        .ToResultDto();
    }

    public async Task<ResultDto<ModalityDto>> CreateAsync(CreateUpdateModalityDto input)
    {
        // The new id is generated up front and is simply dropped if any reference check below
        // fails.
        CreateModalityArgs args = input.ToCreateModalityArgs(GuidGenerator.Create());

        var branchQuery = await _branchManager.GetQueryableAsync();
        var branchEntity = branchQuery.Value.FirstOrDefault(b => b.Id == input.BranchId);
        if (branchEntity == null)
        {
            // The same error code is used for branch, room and group; the entity and field names
            // passed as arguments tell them apart.
            return Result.Fail<ModalityDto>(Localizer["ErrorCode:Masterdata:411", "BranchEntity", "BranchId"]).ToResultDto<ModalityDto>();
        }
        args.Branch = new ModalityValueObjectArgs { Id = branchEntity.Id, Code = branchEntity.Code, Name = branchEntity.Name };

        // Room is optional. A null RoomId leaves args.Room unset instead of failing.
        if (input.RoomId != null)
        {
            var roomQuery = await _roomManager.GetQueryableAsync();
            var roomQueryEntity = roomQuery.Value.FirstOrDefault(b => b.Id == input.RoomId);
            if (roomQueryEntity == null)
            {
                return Result.Fail<ModalityDto>(Localizer["ErrorCode:Masterdata:411", "RoomEntity", "RoomId"]).ToResultDto<ModalityDto>();
            }
            args.Room = new ModalityValueObjectArgs { Id = roomQueryEntity.Id, Code = roomQueryEntity.Code, Name = roomQueryEntity.Name };
        }

        var modalityGroup = await _modalityGroupManager.GetAsync(input.GroupId);
        if (modalityGroup.IsFailed)
        {
            return Result.Fail<ModalityDto>(Localizer["ErrorCode:Masterdata:411", "ModalityGroupEntity", "GroupId"]).ToResultDto<ModalityDto>();
        }
        // Only the group's id and name are carried; its code is set to empty.
        args.Group = new ModalityValueObjectArgs { Id = modalityGroup.Value.Id, Code = string.Empty, Name = modalityGroup.Value.Name };

        var entity = ModalityEntity.Create(args);
        // Failures from the manager, such as its own validation, are passed through with their
        // original errors.
        var result = await _modalityManager.CreateAsync(entity);
        return result.IsFailed
            ? Result.Fail<ModalityDto>(result.Errors).ToResultDto<ModalityDto>()
            : Result.Ok(result.ValueOrDefault.ToModalityDto()).ToResultDto();
    }

    public async Task<ResultDto<ModalityDto>> UpdateAsync(Guid id, CreateUpdateModalityDto input)
    {
        var modality = await _modalityManager.GetAsync(id);

        ModalityEntity oldEntity = modality.Value;
        // Branch and group are looked up only when their ids differ from the stored ones. When
        // they match, args.Branch and args.Group stay as ToUpdateModalityArgs left them.
        UpdateModalityArgs args = input.ToUpdateModalityArgs();

        if (oldEntity.Branch.BranchId != input.BranchId)
        {
            var branchQuery = await _branchManager.GetQueryableAsync();
            var branchEntity = branchQuery.Value.FirstOrDefault(b => b.Id == input.BranchId);
            if (branchEntity == null)
            {
                return Result.Fail<ModalityDto>(Localizer["ErrorCode:Masterdata:411", "BranchEntity", "BranchId"]).ToResultDto<ModalityDto>();
            }
            args.Branch = new ModalityValueObjectArgs { Id = branchEntity.Id, Code = branchEntity.Code, Name = branchEntity.Name };

        }
        // Unlike branch and group, the room is looked up whenever RoomId is given, even if it is
        // unchanged.
        if (input.RoomId != null)
        {
            var roomQuery = await _roomManager.GetQueryableAsync();
            var roomQueryEntity = roomQuery.Value.FirstOrDefault(b => b.Id == input.RoomId);
            if (roomQueryEntity == null)
            {
                return Result.Fail<ModalityDto>(Localizer["ErrorCode:Masterdata:411", "RoomEntity", "RoomId"]).ToResultDto<ModalityDto>();
            }
            args.Room = new ModalityValueObjectArgs { Id = roomQueryEntity.Id, Code = roomQueryEntity.Code, Name = roomQueryEntity.Name };
        }
        if (oldEntity.Group.ModalityGroupId != input.GroupId)
        {
            var modalityGroup = await _modalityGroupManager.GetAsync(input.GroupId);
            if (modalityGroup.IsFailed)
            {
                return Result.Fail<ModalityDto>(Localizer["ErrorCode:Masterdata:411", "ModalityGroupEntity", "GroupId"]).ToResultDto<ModalityDto>();
            }
            args.Group = new ModalityValueObjectArgs { Id = modalityGroup.Value.Id, Code = string.Empty, Name = modalityGroup.Value.Name };
        }
        var updationResult = await _modalityManager.UpdateAsync(oldEntity, args);
        return updationResult.IsFailed
            ? Result.Fail<ModalityDto>(updationResult.Errors).ToResultDto<ModalityDto>()
            : Result.Ok(updationResult.ValueOrDefault.ToModalityDto()).ToResultDto();


    }

    public async Task<ResultDto> DeleteAsync(Guid id)
    {
        // A failure is wrapped as a bool result so the errors can be carried; success returns the
        // untyped ResultDto.
        var deleteResult = await _modalityManager.DeleteAsync(id);
        return deleteResult.IsFailed
            ? Result.Fail<bool>(deleteResult.Errors).ToResultDto<bool>()
            : Result.Ok().ToResultDto();
    }

    public override async Task<IRemoteStreamContent> ExportAsync(ModalityGetListDto input)
    {
        // MaxMaxResultCount is static, so raising it affects every request in the process until it
        // is set back to 1000 below. Both it and MaxResultCount are raised so GetListAsync returns
        // the whole filtered list in one page.
        LimitedResultRequestDto.MaxMaxResultCount = int.MaxValue;
        input.MaxResultCount = int.MaxValue;

        var listResult = await GetListAsync(input);
        var items = listResult.Value;

        LimitedResultRequestDto.MaxMaxResultCount = 1000;

        // A GUID file name keeps concurrent exports in the shared temp directory from colliding.
        string filePath = Path.GetTempPath() + Guid.NewGuid().ToString() + ".xlsx";


        var exportModalities = items.Items.Select(m => m.ToModalityExportDto()).ToList();
        // Columns listed in ExcludedColumns are passed to the helper along with the localizer and
        // the target path.
        ExcelHelper.ExportListToExcel<ModalityExportDto>(exportModalities, Localizer, filePath, ExcludedColumns);

        // DeleteOnClose removes the temp file once the returned stream is disposed, and
        // FileShare.None keeps other handles off it meanwhile. The download name is always
        // ModalityData.xlsx, whatever the temp name.
        return new RemoteStreamContent(new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None, 4096, FileOptions.DeleteOnClose), "ModalityData.xlsx");
    }

    public async Task<ResultDto<List<ModalityDto>>> GetListByModalityGroupAsync(List<Guid> modalityGroupIds)
    {
        IQueryable<ModalityEntity> queryable = (await _modalityManager.GetQueryableAsync()).Value;

        // Contains over the id list becomes a set-membership filter in the query; an empty list
        // matches nothing and yields an empty list.
        var modalities = await queryable.Where(r => modalityGroupIds.Contains(r.Group.ModalityGroupId)).ToListAsync();
        return Result.Ok(modalities.Select(x => x.ToModalityDto()).ToList()).ToResultDto();
    }


    public async Task<bool> RemoveQuestionerModalityAsync(Guid id)
    {
        // Passes through the manager's boolean unchanged: true when it reports removal, false
        // otherwise.
        if (await _modalityManager.RemoveModalityQuestionerValueObjectAsync(id))
        {
            return true;
        }

        return false;

    }

    public async Task<List<Guid>> GetQuestionerModalityFileIdAsync(List<Guid> ModalityIds)
    {
        // Delegates directly to the manager; this method adds no filtering or ResultDto wrapping.
        return await _modalityManager.GetQuestionerFileIdsAsync(ModalityIds);
    }


}
