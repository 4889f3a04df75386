/*
 * Manages provider aggregates on top of the generic entity manager and adds an audit trail and
 * change events. Create, update and activation changes append a log entry stamped with the current
 * user, a localized action text and the UTC time. Update and delete also publish local events
 * carrying the provider's tenant and id. Other helpers attach typed additional information and
 * read logs, documents and extra inputs.
 */
using FluentResults;
using Melteria.Masterdata.AdditionalInfoType;
using Melteria.Masterdata.Args.Provider;
using Melteria.Masterdata.Enums;
using Melteria.Masterdata.LocalEventArgs;
using Melteria.Masterdata.Localization;
using Microsoft.Extensions.Localization;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Local;
using Volo.Abp.Users;

namespace Melteria.Masterdata.Provider;

public class ProviderManager(IRepository<ProviderEntity, Guid> repository, IRepository<AdditionalInfoTypeEntity, Guid> additionalInfoTypeRepository,
    ILocalEventBus localEventBus, ICurrentUser currentUser, IStringLocalizer<MasterdataResource> localizer)
    : EntityManager<ProviderEntity, UpdateProviderArgs>(repository)
{
    /// <summary>
    /// The Ids filter applies only to a non-empty list; Code and Name match by substring and are
    /// skipped when null or whitespace.
    /// </summary>
    public async Task<Result<IQueryable<ProviderEntity>>> CreateFilteredQuery(ProviderCreateFilteredQueryArgs args)
        => Result.Ok((await Repository.GetQueryableAsync())
            .WhereIf(args.Ids is { Count: > 0 }, p => args.Ids.Contains(p.Id))
            .WhereIf(!string.IsNullOrWhiteSpace(args.Code), p => p.Code.Contains(args.Code))
            .WhereIf(!string.IsNullOrWhiteSpace(args.Name), p => p.Name.Contains(args.Name)));

    public override Task<Result<ProviderEntity>> CreateAsync(ProviderEntity provider)
    {
        // The log is appended before the base create runs, so it is already on the entity passed
        // in.
        AddLog(provider, ProviderLogActionEnum.Create);
        return base.CreateAsync(provider);
    }

    public override async Task<Result<ProviderEntity>> UpdateAsync(ProviderEntity provider, UpdateProviderArgs args)
    {
        // The base update runs first, so the log entry and the event read the provider's code and
        // name after it has run.
        var result = await base.UpdateAsync(provider, args);
        AddLog(provider, ProviderLogActionEnum.Update);
        await localEventBus.PublishAsync(new ProviderUpdatedLocalEto(provider.TenantId, provider.Id, provider.Code, provider.Name));
        return result;
    }

    public async Task<Result> DeleteAsync(ProviderEntity provider)
    {
        // Delegates to the id-based delete, then announces the removal with the provider's tenant
        // and id.
        var result = await DeleteAsync(provider.Id);
        await localEventBus.PublishAsync(new ProviderDeletedLocalEto(provider.TenantId, provider.Id));
        return result;
    }

    public Task<Result<ProviderEntity>> ActivateProvider(ProviderEntity provider) => SetActiveAsync(provider, true, ProviderLogActionEnum.Activate);

    public Task<Result<ProviderEntity>> DeactivateProvider(ProviderEntity provider) => SetActiveAsync(provider, false, ProviderLogActionEnum.Deactivate);

    public Result AddAdditionalInfo(ProviderEntity provider, ProviderAdditionalInfoArgs args)
    {
        // One query loads every referenced type; each info then takes its type's name, validation
        // regex and obligatoriness from that list.
        var typeIds = args.AdditionalInfo.Select(x => x.AdditionalInfoTypeId).ToList();
        var types = additionalInfoTypeRepository.GetQueryableAsync().Result.Where(t => typeIds.Contains(t.Id)).ToList();
        provider.AddAdditionalInfo(args.AdditionalInfo.Select(info =>
        {
            // An unknown type id throws EntityNotFoundException while the list is being built,
            // before provider.AddAdditionalInfo runs, so the provider is left unchanged.
            var type = types.FirstOrDefault(t => t.Id == info.AdditionalInfoTypeId)
                ?? throw new EntityNotFoundException(typeof(AdditionalInfoTypeEntity), info.AdditionalInfoTypeId);
            // Provider id and code come from args, not from the provider object.
            return new ProviderAdditionalInfoValueObject(args.ProviderId, args.ProviderCode, type.Id, type.Name, info.AdditionalInfoValue,
                type.ValidationRegex, type.ProviderObligatoriness);
        }).ToList());
        return Result.Ok();
    }

    /// <summary>
    /// Passes an empty list to the same entity method that AddAdditionalInfo uses.
    /// </summary>
    public void RemoveAdditionalInfo(ProviderEntity provider) => provider.AddAdditionalInfo([]);

    /// <summary>
    /// Flattens the logs of the matching provider; an unknown id gives an empty query, not a
    /// failure.
    /// </summary>
    public async Task<Result<IQueryable<ProviderLogValueObject>>> GetLogsListByProviderIdAsync(Guid providerId)
        => Result.Ok((await Repository.GetQueryableAsync()).Where(p => p.Id == providerId).SelectMany(p => p.Logs));

    public async Task<Result<ProviderDocumentsArgs>> GetDocumentByProviderIdAsync(Guid id)
    {
        // GetAsync throws EntityNotFoundException when no provider has this id.
        var provider = await Repository.GetAsync(id);
        return Result.Ok(new ProviderDocumentsArgs
        {
            Documents = provider.Documents,
            SuspendJobOrder = provider.SuspendJobOrder,
            SuspendReportingProcess = provider.SuspendReportingProcess,
            SuspendDeliveryProcess = provider.SuspendDeliveryProcess
        });
    }

    public Task<List<ProviderExtraInputArgs>> GetExtraInputsByProviderIdAsync(Guid id) => GetExtraInputsByProviderIdsAsync([id]);

    /// <summary>
    /// Loads the whole providers, then flattens their extra inputs in memory; an empty id list
    /// returns an empty list.
    /// </summary>
    public async Task<List<ProviderExtraInputArgs>> GetExtraInputsByProviderIdsAsync(List<Guid> ids)
        => (await Repository.GetListAsync(p => ids.Contains(p.Id))).SelectMany(p => p.ExtraInputs).Select(x => new ProviderExtraInputArgs
        {
            Id = x.Id,
            ProviderId = x.ProviderId,
            ProviderName = x.ProviderName,
            FieldName = x.FieldName,
            FieldType = x.FieldType,
            IsHidden = x.IsHidden,
            DDLOptions = x.DDLOptions
        }).ToList();

    private async Task<Result<ProviderEntity>> SetActiveAsync(ProviderEntity provider, bool isActive, ProviderLogActionEnum action)
    {
        provider.SetActive(isActive);
        AddLog(provider, action);
        return Result.Ok(await Repository.UpdateAsync(provider));
    }

    /// <summary>
    /// The localizer key embeds the action's numeric value, so an action with value 3 looks up
    /// ProviderLogActionEnum:3.
    /// </summary>
    private void AddLog(ProviderEntity provider, ProviderLogActionEnum action)
        => provider.AddLog(new ProviderLogValueObject(provider.Id, provider.Code, provider.Name, action, LogTypeEnum.Provider, currentUser.Id,
            currentUser.UserName, localizer[$"ProviderLogActionEnum:{(byte)action}"], DateTime.UtcNow));
}
