/*
 * Serves branch records to callers as result-wrapped DTOs. Reads go through BranchManager
 * queryables and BranchMapper. Writes build or load a BranchEntity, attach child value objects,
 * hand it to the manager to persist, and then publish events. Create and update share
 * ResolveDefaultCoverageAsync, which checks the optional provider and plan pair before anything is
 * saved. Most manager failures come back as errors inside ResultDto instead of being thrown. A
 * working-hours query merges today's branch and room schedules into one hour range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melteria.Masterdata.Args.Branch;
using Melteria.Masterdata.BodyPart;
using Melteria.Masterdata.CoveragePlan;
using Melteria.Masterdata.Extensions;
using Melteria.Masterdata.Localization;
using System.Linq;
using System.Threading.Tasks;
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Masterdata.Provider;
using Melteria.Masterdata.Room;
using Melteria.Shared.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.EventBus.Local;
using FluentResults;
using Melteria.Masterdata.AdditionalInfo;
using Melteria.Masterdata.LocalEventArgs.AdditionalInfo;

namespace Melteria.Masterdata.Branch;

/// <summary>
/// Application service for managing branch entities including CRUD operations,
/// querying, and selection functionality for UI components.
/// </summary>
public class BranchAppService(
    ILocalUserRepository localUserRepository,
    IStringLocalizer<MasterdataResource> localizer) : MasterdataAppService<BranchGetListDto, BranchDto>(localizer), IBranchAppService
{
    /// <summary>
    /// Kept from the primary constructor and used only to look up users by id when responsible
    /// personnel are attached in create and update.
    /// </summary>
    private readonly ILocalUserRepository LocalUserRepository = localUserRepository;

    /// <summary>
    /// These properties go through LazyServiceProvider, so the managers and event buses are
    /// resolved on use and the constructor only needs the repository and localizer.
    /// </summary>
    private BranchManager _branchManager => LazyServiceProvider.LazyGetRequiredService<BranchManager>();
    private ProviderManager _providerManager => LazyServiceProvider.LazyGetRequiredService<ProviderManager>();
    private CoveragePlanManager _coveragePlanManager => LazyServiceProvider.LazyGetRequiredService<CoveragePlanManager>();
    private IDistributedEventBus _distributedEventBus => LazyServiceProvider.LazyGetRequiredService<IDistributedEventBus>();
    private ILocalEventBus _localEventBus => LazyServiceProvider.LazyGetRequiredService<ILocalEventBus>();

    /// <summary>
    /// Overrides the base class's excluded column names; a new array is built each time the
    /// property is read.
    /// </summary>
    protected override string[] ExcludedColumns => new[]
    {
        "Id",
        "AdditionalInfo",
        "PacsRouterRealIP",
        "PacsRouterLocalIP",
        "PacsRouterAEtitle",
        "DefaultCoverage",
        "WorkingTimes",
        "ResponsiblePersonal"
    }; 

    /// <summary>
    /// A failed lookup has its errors copied into a failed ResultDto; on success the entity is
    /// mapped with BranchMapper.
    /// </summary>
    public async Task<ResultDto<BranchDto>> GetAsync(Guid id)
    {
        var result = await _branchManager.GetAsync(id);
        if (result.IsFailed)
            return Result.Fail<BranchDto>(result.Errors).ToResultDto();
        var mappedResult = BranchMapper.ToBranchDto(result.Value);
        return Result.Ok(mappedResult).ToResultDto();
    }

    /// <summary>
    /// The filter arguments come from the input DTO, and the manager returns an IQueryable that is
    /// then counted, sorted, paged and run.
    /// </summary>
    public override async Task<ResultDto<PagedResultDto<BranchDto>>> GetListAsync(BranchGetListDto input)
    {
        var filteredQuery = (await _branchManager.CreateFilteredQueryAsync(input.ToBranchCreateFilteredQueryArgs())).Value;

        // Counted before sorting and paging, so TotalCount covers every filtered row. For example,
        // 45 matches with SkipCount 20 and MaxResultCount 10 give 10 items and TotalCount 45.
        var totalCount = await AsyncExecuter.CountAsync(filteredQuery);

        // Sorting comes before paging so that the skip and take cut the sorted order rather than
        // an arbitrary one.
        filteredQuery = filteredQuery.ApplySorting(input.Sorting);
        filteredQuery = filteredQuery.ApplyPaging(input.SkipCount, input.MaxResultCount);

        var list = await AsyncExecuter.ToListAsync(filteredQuery);

        var response = new PagedResultDto<BranchDto>
        {
            Items = list.Select(x => BranchMapper.ToBranchDto(x)).ToList(),
            TotalCount = totalCount
        };

        return Result.Ok(response).ToResultDto();
    }

    public async Task<ResultDto<List<SelectTwoDto<Guid>>>> GetBranchesSelectTwoListAsync()
    {
        // The projection to id and name runs in the database, and no filter is applied, so every
        // branch the manager's queryable exposes is listed.
        var queryable = (await _branchManager.GetQueryableAsync()).Value;
        var results = await queryable
            .Select(c => new SelectTwoDto<Guid>(c.Id)
            {
                Text = c.Name,
            })
            .ToListAsync();
        return Result.Ok(results).ToResultDto();
    }

    public async Task<ResultDto<List<SelectTwoDto<Guid>>>> GetUserBranchesSelectTwoListAsync()
    {
        // Resolved inside the method rather than through a property. CurrentUser.Id.Value needs an
        // authenticated user, because Nullable.Value throws when Id is null.
        var authBranchStore = LazyServiceProvider.LazyGetRequiredService<AbpExt.BranchAuthority.Abstractions.IBranchAuthorityStore>(); 
        // Each key/value entry from the store becomes one option, with the key as the id and the
        // value as the display text.
        var selectTwoList = (await authBranchStore.GetUserAuthorityBranchConfigurationsAsync(CurrentUser.Id.Value))
        .Select(c => new SelectTwoDto<Guid>(c.Key)
        {
            Text = c.Value,
        })
        .ToList();

        return Result.Ok(selectTwoList).ToResultDto();
    }

    /// <summary>Resolves the default coverage DTO from provider/plan pair. Validates plan belongs to provider.</summary>
    private async Task<Result<CreateBranchDefaultCoverageArgs?>> ResolveDefaultCoverageAsync(
        Guid? providerId, Guid? coveragePlanId)
    {
        // Neither id given means no default coverage: success with a null value, which callers
        // assign straight into their args.
        if (!providerId.HasValue && !coveragePlanId.HasValue)
            return Result.Ok<CreateBranchDefaultCoverageArgs?>(null);

        // Exactly one of the two ids given is rejected, because a default coverage needs both the
        // provider and the plan.
        if (!providerId.HasValue || !coveragePlanId.HasValue)
            return Result.Fail<CreateBranchDefaultCoverageArgs?>(Localizer["Branch:DefaultCoverageRequiresProviderAndPlan"]);

        // The provider is loaded first; if that fails, its errors are returned and the plan is
        // never looked up.
        var providerResult = await _providerManager.GetAsync(providerId.Value);
        if (providerResult.IsFailed)
            return Result.Fail<CreateBranchDefaultCoverageArgs?>(providerResult.Errors);

        var planResult = await _coveragePlanManager.GetAsync(coveragePlanId.Value);
        if (planResult.IsFailed)
            return Result.Fail<CreateBranchDefaultCoverageArgs?>(planResult.Errors);

        // The plan's own insurance provider id must equal the loaded provider's id. A plan
        // belonging to provider A paired with provider B fails here.
        if (planResult.Value.InsuranceProvider.InsuranceProviderId != providerResult.Value.Id)
            return Result.Fail<CreateBranchDefaultCoverageArgs?>(Localizer["Branch:DefaultCoveragePlanNotOfProvider"].Value);

        // Codes and names are copied next to the ids, so the branch keeps the coverage details as
        // they were when it was saved.
        return Result.Ok<CreateBranchDefaultCoverageArgs?>(new CreateBranchDefaultCoverageArgs
        {
            ProviderId = providerResult.Value.Id,
            ProviderCode = providerResult.Value.Code,
            ProviderName = providerResult.Value.Name,
            CoveragePlanId = planResult.Value.Id,
            CoveragePlanCode = planResult.Value.Code,
            CoveragePlanName = planResult.Value.Name
        });
    }

    /// <summary>
    /// The steps run in order: map the input with a fresh id, validate the default coverage, build
    /// the entity, attach child collections, add additional info, persist, then publish. A coverage
    /// failure returns before any entity exists.
    /// </summary>
    public async Task<ResultDto<BranchDto>> CreateAsync(CreateUpdateBranchDto input)
    {
        var createArgs = BranchMapper.ToCreateBranchArgs(input, GuidGenerator.Create());

        var defaultCoverageResult = await ResolveDefaultCoverageAsync(input.DefaultProviderId, input.DefaultCoveragePlanId);
        if (defaultCoverageResult.IsFailed)
            return Result.Fail<BranchDto>(defaultCoverageResult.Errors).ToResultDto();
        createArgs.DefaultCoverage = defaultCoverageResult.Value;

        var entity = BranchEntity.Create(createArgs);

        // Handle responsible personal
        if (input.ResponsiblePersonal.Any())
        {
            // Only ids that match an existing local user produce a value object; unknown ids are
            // dropped without an error. Each value object carries the new branch's id and code.
            var responsiblePersonalList = (await LocalUserRepository.GetQueryableAsync())
                .Where(x => input.ResponsiblePersonal.Contains(x.Id))
                .Select(u => BranchLocalUserValueObject.Create(entity.Id, entity.Code, u.Id, u.UserName))
                .ToList();

            entity.AddResponsiblePersonal(responsiblePersonalList);
        }

        // The PACS lists are read from the mapped createArgs, not from the input, and each address
        // becomes one value object tied to the branch id and code.
        if (createArgs.PacsRouterLocalIP != null && createArgs.PacsRouterLocalIP.Any())
        {
            // Handle PACS Router Local IP
            var pacsRouterLocalIPList = createArgs.PacsRouterLocalIP.Select(x =>
                BranchPacsRouterLocalIPValueObject.Create(
                    entity.Id,
                    entity.Code,
                    x)).ToList();
            entity.AddPacsRouterLocalIPs(pacsRouterLocalIPList);
        }

        if (createArgs.PacsRouterRealIP != null && createArgs.PacsRouterRealIP.Any())
        {
            // Handle PACS Router Real IP
            var pacsRouterRealIPList = createArgs.PacsRouterRealIP.Select(x =>
                BranchPacsRouterRealIPValueObject.Create(
                    entity.Id,
                    entity.Code,
                    x)).ToList();
            entity.AddPacsRouterRealIPs(pacsRouterRealIPList);
        }

        // Handle working times
        if (createArgs.WorkingTimes != null && createArgs.WorkingTimes.Any())
        {
            // Each working-time entry keeps its Day, Start and End;
            // GetBranchAndRoomWorkingHoursForDayAsync later matches Day against today.
            var workingTimeList = createArgs.WorkingTimes.Select(x =>
                BranchWorkingTimeValueObject.Create(
                    entity.Id,
                    entity.Code,
                    x.Day,
                    x.Start,
                    x.End)).ToList();

            entity.AddBranchWorkingTimes(workingTimeList);
        }


        // Additional info is handled only when the list has entries. A manager failure here aborts
        // the create before the branch is persisted.
        if (input.AdditionalInfo != null && input.AdditionalInfo.Count > 0)
        {
            var addAdditionalInfoArgs = new AddAdditionalInfoToBranchArgs
            {
                BranchId = entity.Id,
                BranchCode = entity.Code,
                AdditionalInfo = AdditionalInfoMapper.ToAdditionalInfo(input.AdditionalInfo)
            };
            var addAdditionalResult = await _branchManager.AddAdditionalInfoAsync(entity, addAdditionalInfoArgs);

            if (addAdditionalResult.IsFailed)
                return Result.Fail<BranchDto>(addAdditionalResult.Errors).ToResultDto();

            // The local event is published before the manager's CreateAsync call below. A null
            // TenantId is sent as Guid.Empty, and each item is reduced to a type id and value
            // pair.
            await _localEventBus.PublishAsync(new AdditionalInfoValueObjectAddedLocalEto
            {
                TenantId = entity.TenantId ?? Guid.Empty,
                EntityId = entity.Id,
                EntityType = "B",
                AdditionalInfo = input.AdditionalInfo.Select(x =>
                    (x.AdditionalInfoTypeId, x.AdditionalInfoValue)).ToList()
            });

            Logger.LogDebug("AdditionalInfoValueObjectAddedLocalEto Event Published");
        }

        // Create the branch
        var branchEntity = await _branchManager.CreateAsync(entity);

        // The distributed created event goes out only after the manager has created the branch. On
        // failure its errors are returned and no event is sent.
        if (branchEntity.IsFailed)
            return Result.Fail<BranchDto>(branchEntity.Errors).ToResultDto();

        // Publish branch created event
        await _distributedEventBus.PublishAsync(
            new AbpExt.BranchAuthority.Abstractions.AuthorityBranchCreatedEto
            {
                Id = branchEntity.Value.Id,
                Name = branchEntity.Value.Name,
                TenantId = branchEntity.Value.TenantId
            });

        // ValueOrDefault is not null here, because the failed case has already returned.
        return Result.Ok(BranchMapper.ToBranchDto(branchEntity.ValueOrDefault)).ToResultDto();
    }

    /// <summary>
    /// Loads the existing entity and mutates it before UpdateAsync applies updateArgs. Unlike
    /// create, an empty or missing collection in the input clears what the branch had.
    /// </summary>
    public async Task<ResultDto<BranchDto>> UpdateAsync(Guid id, CreateUpdateBranchDto input)
    {
        var branch = await _branchManager.GetAsync(id);
        if (branch.IsFailed)
            return Result.Fail<BranchDto>(branch.Errors).ToResultDto();
        var entity = branch.Value;
        var updateArgs = BranchMapper.ToUpdateBranchArgs(input);
        var defaultCoverageResult = await ResolveDefaultCoverageAsync(input.DefaultProviderId, input.DefaultCoveragePlanId);
        if (defaultCoverageResult.IsFailed)
            return Result.Fail<BranchDto>(defaultCoverageResult.Errors).ToResultDto();
        updateArgs.DefaultCoverage = defaultCoverageResult.Value;

        // Handle responsible personal
        if (input.ResponsiblePersonal.Any())
        {
            // A non-empty ResponsiblePersonal list passes the matching users to
            // AddResponsiblePersonal; an empty list removes all personnel from the branch.
            var responsiblePersonalList = (await LocalUserRepository.GetQueryableAsync())
                .Where(x => input.ResponsiblePersonal.Contains(x.Id))
                .Select(u => BranchLocalUserValueObject.Create(entity.Id, entity.Code,  u.Id, u.UserName))
                .ToList();

            entity.AddResponsiblePersonal(responsiblePersonalList);
        }
        else
            entity.RemoveAllResponsiblePersonal();

        // Handle working times
        if (updateArgs.WorkingTimes != null && updateArgs.WorkingTimes.Count > 0)
        {
            // A null or empty WorkingTimes list removes the branch's working times instead of
            // leaving them unchanged.
            var workingTimeList = updateArgs.WorkingTimes.Select(x =>
                BranchWorkingTimeValueObject.Create(
                    entity.Id,
                    entity.Code,
                    x.Day,
                    x.Start,
                    x.End)).ToList();

            entity.AddBranchWorkingTimes(workingTimeList);
        }else
            entity.RemoveBranchWorkingTimes(); 

        // Handle additional info
        if (input.AdditionalInfo != null && input.AdditionalInfo.Count > 0)
        {
            // When entries are present, they go through the manager and an updated event is
            // published afterwards; a manager failure returns before the branch is updated.
            var addAdditionalInfoArgs = new AddAdditionalInfoToBranchArgs
            {
                BranchId = entity.Id,
                BranchCode = entity.Code,
                AdditionalInfo = AdditionalInfoMapper.ToAdditionalInfo(input.AdditionalInfo)
            };
            
            var addAdditionalResult = await _branchManager.AddAdditionalInfoAsync(entity, addAdditionalInfoArgs);

            if (addAdditionalResult.IsFailed)
                return Result.Fail<BranchDto>(addAdditionalResult.Errors).ToResultDto();

            // Same payload shape as the added event in CreateAsync, but sent as the updated event
            // type.
            await _localEventBus.PublishAsync(new AdditionalInfoValueObjectUpdatedLocalEto
            {
                TenantId = entity.TenantId ?? Guid.Empty,
                EntityId = entity.Id,
                EntityType = "B",
                AdditionalInfo = input.AdditionalInfo.Select(x =>
                    (x.AdditionalInfoTypeId, x.AdditionalInfoValue)).ToList()
            });
            Logger.LogDebug("AdditionalInfoValueObjectUpdatedLocalEto Event Published");
        }
        else
        {
            // With no additional info in the input, the existing info is removed and a deleted
            // event is published that carries only the tenant and entity ids.
            await _branchManager.RemoveAdditionalInfoAsync(entity);

            await _localEventBus.PublishAsync(new AdditionalInfoValueObjectDeletedLocalEto
            {
                TenantId = entity.TenantId ?? Guid.Empty,
                EntityId = entity.Id
            });

            Logger.LogDebug($"AdditionalInfoValueObjectDeletedLocalEto Event Published");
        }

        // The child changes made above are already on the entity when the manager applies
        // updateArgs and persists it.
        var branchEntity = await _branchManager.UpdateAsync(entity, updateArgs);

        if (branchEntity.IsFailed)
            return Result.Fail<BranchDto>(branchEntity.Errors).ToResultDto();

        // Publish branch updated event
        await _distributedEventBus.PublishAsync(new AbpExt.BranchAuthority.Abstractions.AuthorityBranchUpdatedEto
        {
            Id = branchEntity.Value.Id,
            Name = branchEntity.Value.Name,
            IsActive = branchEntity.Value.IsActive,
            TenantId = branchEntity.Value.TenantId
        });

        // The updated event published just before this also carries IsActive, which the created
        // event does not.
        return Result.Ok(BranchMapper.ToBranchDto(branchEntity.ValueOrDefault)).ToResultDto();
    }

    /// <summary>
    /// A failure is wrapped as Result.Fail&lt;bool&gt; only to carry its errors; success returns a
    /// plain ResultDto with no value.
    /// </summary>
    public async Task<ResultDto> DeleteAsync(Guid id)
    {
        var result = await _branchManager.DeleteAsync(id);
        if (result.IsFailed)
            return Result.Fail<bool>(result.Errors).ToResultDto();

        return Result.Ok().ToResultDto();
    }

    public async Task<ResultDto<List<BranchDto>>> GetListByIdsAsync(List<Guid> ids)
    {
        var queryable = (await _branchManager.GetQueryableAsync()).Value;

        // Contains on the id list becomes a filter in the query, and mapping runs in memory after
        // ToListAsync. Ids with no branch are left out, and an empty id list gives an empty
        // result.
        var result = (await queryable.Where(r => ids.Contains(r.Id)).ToListAsync()).Select(x => BranchMapper.ToBranchDto(x)).ToList();
        return Result.Ok(result).ToResultDto();
    }

    #region WorkingTimes

    /// <summary>
    /// Any exception inside is turned into a failed ResultDto that holds its message, so callers
    /// get a result instead of an exception.
    /// </summary>
    public async Task<ResultDto<WorkingHoursRangeDto>> GetBranchAndRoomWorkingHoursForDayAsync(Guid branchId, List<Guid> roomIds)
    {
        try
        {
            var currentDate = DateTime.Now;
            // Uses the server's local clock. Casting DayOfWeek to byte gives Sunday 0 through
            // Saturday 6, which is compared with each stored Day.
            var currentDayOfWeek = (byte)currentDate.DayOfWeek;

            // Both lookups finish before the null check, so rooms are loaded even when the branch
            // is missing.
            var branch = await GetBranchDataAsync(branchId);
            var rooms = await GetRoomDataAsync(branchId, roomIds);

            // A null branch covers three cases: a failed queryable, an unknown id, or an inactive
            // branch.
            if (branch == null)
                return Result.Fail<WorkingHoursRangeDto>("Branch not found or inactive").ToResultDto();

            // Process data in parallel
            var branchWorkingHoursTask = Task.Run(() =>
                branch.WorkingTimes
                    .Where(wt => wt.Day == currentDayOfWeek)
                    .Select(wt => new { wt.Start, wt.End })
                    .ToList());

            // Flattens the working times of all selected rooms, keeping only today's entries.
            var roomWorkingHoursTask = Task.Run(() =>
                rooms
                    .AsParallel()
                    .SelectMany(r => r.WorkingTimes
                        .Where(wt => wt.Day == currentDayOfWeek)
                        .Select(wt => new { wt.Start, wt.End }))
                    .ToList());

            // After WhenAll, awaiting each task only reads its finished result.
            await Task.WhenAll(branchWorkingHoursTask, roomWorkingHoursTask);

            var branchWorkingHours = await branchWorkingHoursTask;
            var roomWorkingHours = await roomWorkingHoursTask;

            // Combine all working hours
            var allWorkingHours = new List<dynamic>();
            // The list is dynamic so both projections fit in one list; Start and End are resolved
            // at runtime in the min and max step.
            allWorkingHours.AddRange(branchWorkingHours);
            allWorkingHours.AddRange(roomWorkingHours);

            // With no entries for today, the result is a fixed 8 to 24 range with HasWorkingHours
            // false.
            if (!allWorkingHours.Any())
            {
                return Result.Ok(new WorkingHoursRangeDto
                {
                    BranchId = branchId,
                    CurrentDay = currentDayOfWeek,
                    StartHour = 8,  // Default to 8 AM
                    EndHour = 24,   // Default to 12 AM
                    HasWorkingHours = false,
                    Message = $"No working hours found for {currentDate.DayOfWeek}"
                }).ToResultDto();
            }

            // Calculate min and max working hours
            var hourRange = await Task.Run(() =>
            {
                // The range is the earliest start and latest end across branch and rooms combined.
                // Branch 09:00–17:00 plus room 08:30–19:15 gives 08:30 to 19:15, StartHour 8 and
                // EndHour 19, because Hours keeps only the whole-hour part.
                var startTimes = allWorkingHours.AsParallel().Select(wh => wh.Start);
                var endTimes = allWorkingHours.AsParallel().Select(wh => wh.End);

                return new
                {
                    Min = startTimes.Min(),
                    Max = endTimes.Max()
                };
            });

            var result = new WorkingHoursRangeDto
            {
                BranchId = branchId,
                CurrentDay = currentDayOfWeek,
                StartHour = hourRange.Min.Hours,
                EndHour = hourRange.Max.Hours,
                HasWorkingHours = true,
                Message = $"Working hours for {currentDate.DayOfWeek}: {hourRange.Min:hh\\:mm} - {hourRange.Max:hh\\:mm}"
            };

            return Result.Ok(result).ToResultDto();
        }
        catch (Exception ex)
        {
            return Result.Fail<WorkingHoursRangeDto>($"Error retrieving working hours range: {ex.Message}").ToResultDto();
        }
    }

    /// <summary>
    /// Returns null when the manager's queryable fails or when no active branch has this id.
    /// </summary>
    private async Task<BranchEntity> GetBranchDataAsync(Guid branchId)
    {
        var queryableResult = await _branchManager.GetQueryableAsync();
        if (queryableResult.IsFailed)
            return null;

        return await queryableResult.Value
            .Where(b => b.Id == branchId && b.IsActive)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Rooms must belong to the branch and be active; a failed room queryable gives an empty list,
    /// so only branch hours count.
    /// </summary>
    private async Task<List<RoomEntity>> GetRoomDataAsync(Guid branchId, List<Guid> roomIds)
    {
        // Create room query
        var roomService = LazyServiceProvider.LazyGetRequiredService<RoomManager>();
        var roomQueryableResult = await roomService.GetQueryableAsync();
        if (roomQueryableResult.IsFailed)
            return new List<RoomEntity>();

        var roomQuery = roomQueryableResult.Value
            .Where(r => r.Branch != null &&
                       r.Branch.BranchId == branchId &&
                       r.IsActive);

        // Apply the room filter logic
        if (roomIds != null && roomIds.Any())
        {
            // With ids given, the result is limited to those rooms. The branch filter still
            // applies, so ids of other branches' rooms match nothing; a null or empty list keeps
            // every active room of the branch.
            roomQuery = roomQuery.Where(r => roomIds.Contains(r.Id));
        }

        return await roomQuery.ToListAsync();
    }
    #endregion
}
