/*
 * Exposes coverage plan operations: single reads, paged lists of plans and of their change logs,
 * create, update and delete. Each operation hands lookups and persistence to domain managers and
 * maps the entities to DTOs wrapped in a ResultDto. Create and update share one sequence. They
 * check the price list order, build args, resolve the price lists, set the approval template,
 * attach branches and documents, and save the plan. The plan's services are written only after the
 * save, because they are keyed by the saved plan's Id. Some failures come back as a failed
 * ResultDto, and others are raised as UserFriendlyException at warning level.
 */
using FluentResults;
using Melteria.Masterdata.Args.Branch;
using Melteria.Masterdata.Args.Currency;
using Melteria.Masterdata.Args.MainPriceList;
using Melteria.Masterdata.Args.MainPriceListService;
using Melteria.Masterdata.Args.Provider;
using Melteria.Masterdata.Args.CoveragePlan;
using Melteria.Masterdata.Args.Service;
using Melteria.Masterdata.CoveragePlanService;
using Melteria.Masterdata.Currency;
using Melteria.Masterdata.Enums;
using Melteria.Masterdata.Extensions;
using Melteria.Masterdata.Localization;
using Melteria.Masterdata.MainPriceList;
using Melteria.Masterdata.MainPriceListService;
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Masterdata.Provider;
using Melteria.Masterdata.Service;
using Melteria.Shared.Common;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Repositories;
using Melteria.Masterdata.Branch;
using System.Collections.Generic;

namespace Melteria.Masterdata.CoveragePlan;
public partial class CoveragePlanAppService : ApplicationService, ICoveragePlanAppService
{
    /// <summary>
    /// Every dependency is a property resolved through ABP's LazyServiceProvider on access rather
    /// than injected through the constructor, so a manager is only requested by operations that use
    /// it.
    /// </summary>
    private IStringLocalizer<MasterdataResource> Localizer => LazyServiceProvider.LazyGetRequiredService<IStringLocalizer<MasterdataResource>>();
    private CoveragePlanManager _coveragePlanManager => LazyServiceProvider.LazyGetRequiredService<CoveragePlanManager>();
    private CoveragePlanServiceManager _coveragePlanServiceManager => LazyServiceProvider.LazyGetRequiredService<CoveragePlanServiceManager>();
    private BranchManager _branchManager => LazyServiceProvider.LazyGetRequiredService<BranchManager>();
    private CurrencyManager _currencyManager => LazyServiceProvider.LazyGetRequiredService<CurrencyManager>();
    private ProviderManager _providerManager => LazyServiceProvider.LazyGetRequiredService<ProviderManager>();
    private MainPriceListManager _mainPriceListManager => LazyServiceProvider.LazyGetRequiredService<MainPriceListManager>();
    private MainPriceListServiceManager _mainPriceListServiceManager => LazyServiceProvider.LazyGetRequiredService<MainPriceListServiceManager>();
    private ServiceManager _serviceManager => LazyServiceProvider.LazyGetRequiredService<ServiceManager>();

    public async Task<ResultDto<CoveragePlanDto>> GetAsync(Guid id)
    {
        // A failed lookup passes the manager's errors through unchanged; only a success is mapped
        // to the read DTO.
        Result<CoveragePlanEntity> coveragePlan = await _coveragePlanManager.GetAsync(id);
        if (coveragePlan.IsFailed)
        {
            return Result.Fail<CoveragePlanDto>(coveragePlan.Errors).ToResultDto();
        }
        return Result.Ok(coveragePlan.Value.ToCoveragePlanDto()).ToResultDto();
    }
    /// <summary>
    /// Same lookup as GetAsync, but mapped to the DTO shape the update form edits, so a caller can
    /// round-trip it into UpdateAsync.
    /// </summary>
    public async Task<ResultDto<UpdateCoveragePlanDto>> GetForUpdateAsync(Guid id)
    {
        Result<CoveragePlanEntity> coveragePlan = await _coveragePlanManager.GetAsync(id);
        if (coveragePlan.IsFailed)
        {
            return Result.Fail<UpdateCoveragePlanDto>(coveragePlan.Errors).ToResultDto();
        }
        return Result.Ok(coveragePlan.Value.ToUpdateCoveragePlanDto()).ToResultDto();
    }
    public async Task<ResultDto<PagedResultDto<CoveragePlanDto>>> GetListAsync(CoveragePlanGetListDto input)
    {
        // The manager turns the list input into a filtered, not yet executed query; Value is read
        // directly without checking IsFailed.
        Result<IQueryable<CoveragePlanEntity>> filteredQueryResult = await _coveragePlanManager.CreateFilteredQuery(input.ToCoveragePlanCreateFilteredQueryArgs());
        IQueryable<CoveragePlanEntity> filteredQuery = filteredQueryResult.Value;

        // The count runs before sorting and paging so TotalCount covers every match: with 45
        // matches, SkipCount 20 and MaxResultCount 10, Items holds matches 21 to 30 while
        // TotalCount stays 45.
        int totalCount = await AsyncExecuter.CountAsync(filteredQuery);

        filteredQuery = filteredQuery.ApplySorting(input.Sorting);

        filteredQuery = filteredQuery.ApplyPaging(input.SkipCount, input.MaxResultCount);

        List<CoveragePlanEntity> coveragePlanEntities = await AsyncExecuter.ToListAsync(filteredQuery);

        PagedResultDto<CoveragePlanDto> pagedResultDto = new PagedResultDto<CoveragePlanDto>
        {
            Items = coveragePlanEntities.Select(x => x.ToCoveragePlanDto()).ToList(),
            TotalCount = totalCount
        };

        return Result.Ok(pagedResultDto).ToResultDto();
    }

    public async Task<ResultDto<PagedResultDto<CoveragePlanLogDto>>> GetCoveragePlanLogListAsync(CoveragePlanLogGetListDto input)
    {
        // Logs are limited to the one coverage plan named by input.CoveragePlanId, then counted,
        // sorted and paged the same way as GetListAsync.
        var filteredQueryResult = await _coveragePlanManager.GetCoveragePlanLogListByCoveragePlanIdAsync(input.CoveragePlanId);
        var filteredQuery = filteredQueryResult.Value;

        int totalCount = await AsyncExecuter.CountAsync(filteredQuery);

        filteredQuery = filteredQuery.ApplySorting(input.Sorting);

        filteredQuery = filteredQuery.ApplyPaging(input.SkipCount, input.MaxResultCount);

        var coveragePlanLogs = await AsyncExecuter.ToListAsync(filteredQuery);

        PagedResultDto<CoveragePlanLogDto> pagedResultDto = new PagedResultDto<CoveragePlanLogDto>
        {
            Items = coveragePlanLogs.Select(x => x.ToCoveragePlanLogDto()).ToList(),
            TotalCount = totalCount
        };

        return Result.Ok(pagedResultDto).ToResultDto();
    }

    public async Task<ResultDto<CoveragePlanDto>> CreateAsync(CreateCoveragePlanDto input)
    {

        // The three price list references are validated before any lookups run; here a bad order
        // throws, while UpdateAsync returns the same error as a failed result.
        if (NotValidPriceListOrder(input.ParentCoveragePlan, input.ComplementaryCoveragePlan, input.LastComplementaryCoveragePlan))
            throw new UserFriendlyException(Localizer["ErrorCode:Masterdata:420"],
                    logLevel: LogLevel.Warning);

        // The args carry the new plan's Id, which the branch links and the services below reuse
        // before the entity is saved.
        Result<CreateCoveragePlanArgs> argsResult = await GetCreateCoveragePlanArgsAsync(input);

        if (argsResult.IsFailed)
        {
            throw new UserFriendlyException(argsResult.Errors.FirstOrDefault().ToString(),
                logLevel: LogLevel.Warning);
        }

        CreateCoveragePlanArgs args = argsResult.Value;

        // Branches are loaded by the requested ids, and each becomes a branch value object stamped
        // with the new plan's Id and code.
        List<BranchEntity> branches = (await _branchManager.CreateFilteredQueryAsync(new BranchCreateFilteredQueryArgs
        {
            BranchIds = input.BranchIds
        })).Value.ToList();

        List<CoveragePlanBranchValueObject> coveragePlanBranches = branches.Select(b => CoveragePlanBranchValueObject.Create(b.ToCreateCoveragePlanBranchValueObjectArgs(args.Id, input.Code))).ToList();

        // Resolves the parent, complementary and last complementary price lists, plus the service
        // list built from them; a failure here returns without saving anything.
        Result<CoveragePlanPriceListData> priceListDataResult = await GetPriceListDataAsync(args.Id, input);

        if (priceListDataResult.IsFailed)
            return Result.Fail<CoveragePlanDto>(priceListDataResult.Errors).ToResultDto();

        // The resolved price list values replace whatever the args builder set, so the entity is
        // created from the looked-up data.
        args.ParentCoveragePlan = priceListDataResult.Value.ParentCoveragePlan;
        args.ComplementaryCoveragePlan = priceListDataResult.Value.ComplementaryCoveragePlan;
        args.LastComplementaryCoveragePlan = priceListDataResult.Value.LastComplementaryCoveragePlan;

        CoveragePlanEntity entity = CoveragePlanEntity.Create(args);
		
		// With no PriceApprovalTemplate in the input, both file id and file name go to the manager
		// as null.
		var setPriceApprovalTemplateResult = _coveragePlanManager.SetPriceApprovalTemplate(entity,
			input.PriceApprovalTemplate?.FileId,
			input.PriceApprovalTemplate?.FileName);

		if (setPriceApprovalTemplateResult.IsFailed)
		{
			throw new UserFriendlyException(setPriceApprovalTemplateResult.Errors.First().Message, logLevel: LogLevel.Warning);
		}

        // Value is taken without checking IsFailed.
        entity = _coveragePlanManager.AddCoveragePlanBranchesList(entity, coveragePlanBranches).Value;

        // The plan is saved before its services are created, because CreateManyAsync needs the
        // saved plan's Id.
        Result<CoveragePlanEntity> createdEntity = await _coveragePlanManager.CreateAsync(entity);

        if (createdEntity.IsFailed)
        {
            throw new UserFriendlyException(createdEntity.Errors.FirstOrDefault().ToString(),
                logLevel: LogLevel.Warning);
        }

        //create services
        var createServicesResult = await _coveragePlanServiceManager.CreateManyAsync(priceListDataResult.Value.SerciceList, entity.Id);
        // At this point the plan has already been passed to CreateAsync; a failure while creating
        // services still throws.
        if (createServicesResult.IsFailed)
        {
            throw new UserFriendlyException(createServicesResult.Errors.FirstOrDefault().ToString(),
                logLevel: LogLevel.Warning);
        }

        // A null or empty document list simply leaves the new plan without documents.
        if (input.Documents != null && input.Documents.Any())
        {
            var documents = input.Documents.Select(x => CoveragePlanDocumentValueObject.Create(x.ProviderId, createdEntity.Value.Id, x.Text, x.Description, x.Required, x.Document)).ToList();

            createdEntity.Value.AddCoveragePlanDocuments(documents);
        }

        // ValueOrDefault is used here, although IsFailed was already checked above.
        return Result.Ok(createdEntity.ValueOrDefault.ToCoveragePlanDto()).ToResultDto();
    }

    public async Task<ResultDto<CoveragePlanDto>> UpdateAsync(Guid id, UpdateCoveragePlanDto input)
    {

        // Unlike CreateAsync, an invalid price list order here returns a failed result instead of
        // throwing.
        if (NotValidPriceListOrder(input.ParentCoveragePlan, input.ComplementaryCoveragePlan, input.LastComplementaryCoveragePlan))
            return Result.Fail<CoveragePlanDto>(Localizer["ErrorCode:Masterdata:420"]).ToResultDto();

        Result<CoveragePlanEntity> coveragePlanResult = await _coveragePlanManager.GetAsync(id);
        if (coveragePlanResult.IsFailed)
        {
            return Result.Fail<CoveragePlanDto>(coveragePlanResult.Errors).ToResultDto();
        }
        CoveragePlanEntity coveragePlanEntity = coveragePlanResult.Value;
		
		// The approval template is applied to the loaded entity before the update args are built
		// from that entity.
		var setPriceApprovalTemplateResult = _coveragePlanManager.SetPriceApprovalTemplate(coveragePlanEntity,
			input.PriceApprovalTemplate?.FileId,
			input.PriceApprovalTemplate?.FileName);

		if (setPriceApprovalTemplateResult.IsFailed)
		{
			throw new UserFriendlyException(setPriceApprovalTemplateResult.Errors.First().Message, logLevel: LogLevel.Warning);
		}

        // The args are built from both the input and the current entity.
        Result<UpdateCoveragePlanArgs> argsResult = await GetUpdateCoveragePlanArgsAsync(input, coveragePlanEntity);

        if (argsResult.IsFailed)
        {
            throw new UserFriendlyException(argsResult.Errors.FirstOrDefault().ToString(),
                logLevel: LogLevel.Warning);
        }

        UpdateCoveragePlanArgs args = argsResult.Value;

        // Both branch id lists are sorted before comparing, so {B, A} against {A, B} counts as
        // unchanged and skips the reload. A duplicate still counts as a change: {A, A} against {A}
        // differs.
        if (!(coveragePlanEntity.AllowedBranches.Select(x => x.BranchId).OrderBy(x => x).SequenceEqual(input.BranchIds.OrderBy(x=> x))))
        {
            List<BranchEntity> branches = (await _branchManager.CreateFilteredQueryAsync(new BranchCreateFilteredQueryArgs
            {
                BranchIds = input.BranchIds
            })).Value.ToList();

            // The new branch value objects are stamped with the route id, so they point at the
            // plan being updated.
            List<CoveragePlanBranchValueObject> coveragePlanBranches = branches.Select(b => CoveragePlanBranchValueObject.Create(b.ToCreateCoveragePlanBranchValueObjectArgs(id, input.Code))).ToList();

            coveragePlanEntity = _coveragePlanManager.AddCoveragePlanBranchesList(coveragePlanEntity, coveragePlanBranches).Value;
        }

        // Action stays Unknow when only the services of the current price lists are refreshed, and
        // becomes Delete when the services are rebuilt from newly resolved price list data.
        CoveragePlanServiceAction action = CoveragePlanServiceAction.Unknow;
        List<CoveragePlanServiceEntity> servicesTobeUpdated = new List<CoveragePlanServiceEntity>();

        //check Coverage plan Services rebuild
        if (ShouldRebuildServices(coveragePlanEntity, input))
        {
            // Rebuilding resolves the price lists again from the input, and the fresh service list
            // becomes the full set handed to the service manager.
            Result<CoveragePlanPriceListData> priceListDataResult = await GetPriceListDataAsync(id, input);

            if (priceListDataResult.IsFailed)
                return Result.Fail<CoveragePlanDto>(priceListDataResult.Errors).ToResultDto();

            args.ParentCoveragePlan = priceListDataResult.Value.ParentCoveragePlan;
            args.ComplementaryCoveragePlan = priceListDataResult.Value.ComplementaryCoveragePlan;
            args.LastComplementaryCoveragePlan = priceListDataResult.Value.LastComplementaryCoveragePlan;
            action = CoveragePlanServiceAction.Delete;
            servicesTobeUpdated.AddRange(priceListDataResult.Value.SerciceList);
        }
        else
        {
            // Without a rebuild the existing price lists are kept but remapped with the input's
            // values; a plan lacking one of them passes null for that slot.
            args.ParentCoveragePlan = coveragePlanEntity.ParentCoveragePlan?.ToCreateCoveragePlanPriceListValueObjectArgs(input.ParentCoveragePlan);
            args.ComplementaryCoveragePlan = coveragePlanEntity.ComplementaryCoveragePlan?.ToCreateCoveragePlanPriceListValueObjectArgs(input.ComplementaryCoveragePlan);
            args.LastComplementaryCoveragePlan = coveragePlanEntity.LastComplementaryCoveragePlan?.ToCreateCoveragePlanPriceListValueObjectArgs(input.LastComplementaryCoveragePlan);
            // Only services belonging to the plan's current price lists, as adjusted by the input,
            // are collected for the update.
            servicesTobeUpdated.AddRange(await GetUpdatedCurrentPriceListsServicesAsync(coveragePlanEntity, input));
        }
		
        // Documents follow the input: a non-empty list is added to the plan, and a null or empty
        // list goes to RemoveCoveragePlanDocuments, so an update that omits documents drops them.
        if (input.Documents != null && input.Documents.Any())
        {
            var documents = input.Documents.Select(x => CoveragePlanDocumentValueObject.Create(x.ProviderId,
															coveragePlanEntity.Id,
															x.Text,
															x.Description,
															x.Required,
                                                            x.Document)).ToList();

            coveragePlanEntity.AddCoveragePlanDocuments(documents);
        }
        else
        {
            coveragePlanEntity.RemoveCoveragePlanDocuments();
        }

        // The manager applies the args and saves; branches, documents and the template were
        // already set on the entity before this call.
        Result<CoveragePlanEntity> entity = await _coveragePlanManager.UpdateAsync(coveragePlanEntity, args);

        if (entity.IsFailed)
        {
            throw new UserFriendlyException(entity.Errors.FirstOrDefault().ToString(),
                logLevel: LogLevel.Warning);
        }

        //update services
        var result = await _coveragePlanServiceManager
            .UpdateManyCoveragePlanServicesAsync(entity.Value.Id, servicesTobeUpdated, action);

        // Services are updated only after the plan itself saved, keyed by the saved entity's Id
        // and carrying the action chosen above.
        if (result.IsFailed)
        {
            throw new UserFriendlyException(result.Errors.FirstOrDefault().ToString(),
                logLevel: LogLevel.Warning);
        }

        // The returned DTO reflects the entity as the manager's UpdateAsync returned it.
        return Result.Ok(entity.ValueOrDefault.ToCoveragePlanDto()).ToResultDto();
    }

    public async Task<ResultDto> DeleteAsync(Guid id)
    {
        // The manager's delete errors are passed through; on success the result carries no data.
        Result result = await _coveragePlanManager.DeleteAsync(id);
        if (result.IsFailed)
        {
            return Result.Fail<bool>(result.Errors).ToResultDto();
        }
        return Result.Ok().ToResultDto();
    }
    public async Task<ResultDto> DeleteManyAsync(List<Guid> ids)
    {
        // Deletion of the whole id list is one manager call, so its single result reports success
        // or failure for the batch.
        Result result = await _coveragePlanManager.DeleteManyAsync(ids);
        if (result.IsFailed)
        {
            return Result.Fail<bool>(result.Errors).ToResultDto();
        }
        return Result.Ok().ToResultDto();
    }

}
