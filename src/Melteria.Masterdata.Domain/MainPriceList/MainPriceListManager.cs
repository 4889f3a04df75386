/*
 * Domain operations on the main price list beyond plain CRUD: filtered and by-name queries, log
 * reads and appends, and activation changes. Each price-list service keeps its own copy of the
 * list's code, name and active flag, so every update or status change here is pushed through
 * MainPriceListServiceManager to keep those copies in step. An update also publishes a local event
 * with the new code and name.
 */
using FluentResults;
using Melteria.Masterdata.Args.MainPriceList;
using Melteria.Masterdata.LocalEventArgs.MainPriceList;
using Melteria.Masterdata.Localization;
using Melteria.Masterdata.MainPriceListService;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Local;
using Volo.Abp.MultiTenancy;

namespace Melteria.Masterdata.MainPriceList;

public class MainPriceListManager(IRepository<MainPriceListEntity, Guid> repository, MainPriceListServiceManager mainPriceListServiceManager,
    ILocalEventBus localEventBus, ICurrentTenant currentTenant, IStringLocalizer<MasterdataResource> localizer)
    : EntityManager<MainPriceListEntity, UpdateMainPriceListArgs>(repository)
{
    public async Task<Result<IQueryable<MainPriceListEntity>>> CreateFilteredQuery(string code, string name, bool? activeStatus)
        => Result.Ok((await Repository.GetQueryableAsync())
            .WhereIf(!string.IsNullOrWhiteSpace(code), p => p.Code.Contains(code))
            .WhereIf(!string.IsNullOrWhiteSpace(name), p => p.Name.Contains(name))
            .WhereIf(activeStatus.HasValue, p => p.ActiveStatus == activeStatus));

    /// <summary>
    /// AsNoTracking makes the returned log entries read-only snapshots, and an unknown id yields an
    /// empty sequence rather than a failure.
    /// </summary>
    public async Task<Result<IQueryable<MainPriceListLogValueObject>>> GetMainPriceListLogListByMainPriceListIdAsync(Guid mainPriceListId)
        => Result.Ok((await Repository.GetQueryableAsync()).AsNoTracking().Where(p => p.Id == mainPriceListId).SelectMany(p => p.MainPriceListLogs));

    public async Task<Result<MainPriceListEntity>> GetMainPriceListByNameAsync(string name)
    {
        var entity = await (await Repository.GetQueryableAsync()).FirstOrDefaultAsync(p => p.Name == name);
        // Matches the whole name exactly, unlike the Contains filter above, and fails with a
        // localized error whose format arguments name the entity and the field.
        return entity == null ? Result.Fail(localizer["ErrorCode:Masterdata:411", "MainPriceList", "Name"]) : Result.Ok(entity);
    }

    public override async Task<Result<MainPriceListEntity>> UpdateAsync(MainPriceListEntity entity, UpdateMainPriceListArgs args)
    {
        var result = await base.UpdateAsync(entity, args);
        // Runs after the base update so the service copies receive the new code and name.
        await mainPriceListServiceManager.UpdateMainPriceListAsync(entity);
        await localEventBus.PublishAsync(new MainPriceListUpdatedLocalEto(currentTenant.Id, entity.Id, entity.Code, entity.Name));
        return result;
    }

    public Task<Result> ActivateMainPriceListAsync(MainPriceListEntity entity) => SetActiveStatusAsync(entity, true);

    public Task<Result> DeactivateMainPriceListAsync(MainPriceListEntity entity) => SetActiveStatusAsync(entity, false);

    private async Task<Result> SetActiveStatusAsync(MainPriceListEntity entity, bool activeStatus)
    {
        entity.SetActiveStatus(activeStatus);
        await Repository.UpdateAsync(entity);
        // Saves the list first, then refreshes the active flag on every service copy; the result
        // returned is the one from that refresh.
        return await mainPriceListServiceManager.UpdateMainPriceListAsync(entity);
    }

    public Result AddMainPriceListLog(MainPriceListEntity entity, MainPriceListLogValueObject log)
    {
        // Only appends in memory; this method makes no repository call.
        entity.MainPriceListLogs.Add(log);
        return Result.Ok();
    }
}
