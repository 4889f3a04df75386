/*
 * Ties branch persistence to in-process notifications. The create, update and delete overrides run
 * the inherited EntityManager operation first and then publish a created, updated or deleted local
 * message stamped with the current tenant id. Additional info is rebuilt from
 * AdditionalInfoTypeEntity records, so each entry copies the type's name, regex and branch
 * obligatoriness. The bulk methods hand a filter and a per-branch change to the inherited
 * UpdateAllAsync, so user, provider and coverage plan names copied into branches can be refreshed
 * by id.
 */
using FluentResults;
using Melteria.Masterdata.AdditionalInfoType;
using Melteria.Masterdata.Args.Branch;
using Melteria.Masterdata.LocalEventArgs;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Local;
using Volo.Abp.MultiTenancy;

namespace Melteria.Masterdata.Branch;

public interface IBranchRepository : IRepository<BranchEntity, Guid>;

public class BranchManager(IRepository<BranchEntity, Guid> repository, IRepository<AdditionalInfoTypeEntity, Guid> additionalInfoTypeRepository,
    ILocalEventBus localEventBus, ICurrentTenant currentTenant) : EntityManager<BranchEntity, UpdateBranchArgs>(repository)
{
    /// <summary>
    /// Each WhereIf adds its filter only when its condition holds, so blank strings and null or
    /// empty id lists impose nothing, and an all-empty args object returns every branch. String
    /// filters are substring matches: Code "01" matches both "BR-01" and "01-X". The IP and
    /// responsible person filters match when any entry of the owned list matches.
    /// </summary>
    public async Task<Result<IQueryable<BranchEntity>>> CreateFilteredQueryAsync(BranchCreateFilteredQueryArgs args)
        => Result.Ok((await Repository.GetQueryableAsync())
            .WhereIf(!string.IsNullOrWhiteSpace(args.Code), b => b.Code.Contains(args.Code))
            .WhereIf(!string.IsNullOrWhiteSpace(args.Name), b => b.Name.Contains(args.Name))
            .WhereIf(!string.IsNullOrWhiteSpace(args.SecondaryLanguageName), b => b.SecondaryLanguageName.Contains(args.SecondaryLanguageName))
            .WhereIf(!string.IsNullOrWhiteSpace(args.Description), b => b.Description.Contains(args.Description))
            .WhereIf(args.IsActive.HasValue, b => b.IsActive == args.IsActive)
            .WhereIf(!string.IsNullOrWhiteSpace(args.Address), b => b.Address.Contains(args.Address))
            .WhereIf(!string.IsNullOrWhiteSpace(args.PacsRouterRealIP), b => b.PacsRouterRealIPs.Any(ip => ip.PacsRouterRealIP.Contains(args.PacsRouterRealIP)))
            .WhereIf(!string.IsNullOrWhiteSpace(args.PacsRouterLocalIP), b => b.PacsRouterLocalIPs.Any(ip => ip.PacsRouterLocalIP.Contains(args.PacsRouterLocalIP)))
            .WhereIf(!string.IsNullOrWhiteSpace(args.PacsRouterAEtitle), b => b.PacsRouterAEtitle.Contains(args.PacsRouterAEtitle))
            .WhereIf(!string.IsNullOrWhiteSpace(args.ResponsiblePersonal), b => b.ResponsiblePersonals.Any(u => u.UserName.Contains(args.ResponsiblePersonal)))
            .WhereIf(args.UserIds is { Count: > 0 }, b => b.ResponsiblePersonals.Any(u => args.UserIds.Contains(u.UserId)))
            .WhereIf(args.BranchIds is { Count: > 0 }, b => args.BranchIds.Contains(b.Id)));

    /// <summary>
    /// The base create runs first, so if it throws, no created message goes out; otherwise the
    /// message is published whatever Result the base returned.
    /// </summary>
    public override async Task<Result<BranchEntity>> CreateAsync(BranchEntity branch)
    {
        var result = await base.CreateAsync(branch);
        await localEventBus.PublishAsync(new BranchCreatedLocalEto(currentTenant.Id, branch.Id));
        return result;
    }

    /// <summary>
    /// The message carries Code, Name and IsActive as they stand after the base update, and goes
    /// out whatever Result the base returned.
    /// </summary>
    public override async Task<Result<BranchEntity>> UpdateAsync(BranchEntity branch, UpdateBranchArgs args)
    {
        var result = await base.UpdateAsync(branch, args);
        await localEventBus.PublishAsync(new BranchUpdatedLocalEto(currentTenant.Id, branch.Id, branch.Code, branch.Name, branch.IsActive));
        return result;
    }

    /// <summary>
    /// The message carries only the id passed in, with no code or name, and is published after the
    /// base delete returns.
    /// </summary>
    public override async Task<Result> DeleteAsync(Guid id)
    {
        var result = await base.DeleteAsync(id);
        await localEventBus.PublishAsync(new BranchDeletedLocalEto(currentTenant.Id, id));
        return result;
    }

    /// <summary>
    /// Loads each type with GetAsync, one query per entry in input order, so an unknown type id
    /// throws before the branch is changed. Values are copied as given, without checking them
    /// against ValidationRegex, and the branch is only changed in memory; saving is left to the
    /// caller.
    /// </summary>
    public async Task<Result> AddAdditionalInfoAsync(BranchEntity branch, AddAdditionalInfoToBranchArgs args)
    {
        var additionalInfo = new List<BranchAdditionalInfoValueObject>();
        foreach (var info in args.AdditionalInfo)
        {
            var type = await additionalInfoTypeRepository.GetAsync(info.AdditionalInfoTypeId);
            additionalInfo.Add(new(args.BranchId, args.BranchCode, type.Id, type.Name, info.AdditionalInfoValue, type.ValidationRegex, type.BranchObligatoriness));
        }
        branch.AddAdditionalInfo(additionalInfo);
        return Result.Ok();
    }

    /// <summary>
    /// Clears the branch's additional info in memory only; nothing is saved here.
    /// </summary>
    public Task RemoveAdditionalInfoAsync(BranchEntity branch)
    {
        branch.AddAdditionalInfo([]);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Matches branches that list the user among their responsible personnel and renames only that
    /// user's entries.
    /// </summary>
    public Task<Result> UpdateBranchLocalUserAsync(Guid userId, string userName)
        => UpdateAllAsync(b => b.ResponsiblePersonals.Any(u => u.UserId == userId), b => b.RenameResponsiblePersonal(userId, userName));

    /// <summary>
    /// Matches on the default coverage's plan id and swaps in a copy carrying the new plan code and
    /// name, keeping the provider fields.
    /// </summary>
    public Task<Result> UpdateBranchDefaultCoveragePlanAsync(Guid coveragePlanId, string code, string name)
        => UpdateAllAsync(b => b.DefaultCoverage.CoveragePlanId == coveragePlanId,
            b => b.SetDefaultCoverage(b.DefaultCoverage with { CoveragePlanCode = code, CoveragePlanName = name }));

    /// <summary>
    /// Same pattern keyed on the provider id; only the provider code and name change in the copied
    /// coverage.
    /// </summary>
    public Task<Result> UpdateBranchDefaultCoverageProviderAsync(Guid providerId, string code, string name)
        => UpdateAllAsync(b => b.DefaultCoverage.ProviderId == providerId,
            b => b.SetDefaultCoverage(b.DefaultCoverage with { ProviderCode = code, ProviderName = name }));
}
