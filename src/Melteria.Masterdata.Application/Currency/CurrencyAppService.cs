/*
 * Application service for currencies that loads, lists, creates, updates and deletes currency
 * entities through CurrencyManager and wraps the outcomes in ResultDto. Listing builds a filtered
 * query from the input, counts it, and then sorts and pages it. A separate method returns
 * currencies as id/text pairs for a select list. The string localizer is passed on to the base
 * MasterdataAppService.
 */
using FluentResults;
using Melteria.Masterdata.Args.Currency;
using Melteria.Masterdata.Args.Shared;
using Melteria.Masterdata.Extensions;
using Melteria.Masterdata.Localization;
using Melteria.Shared.Common;

using Microsoft.Extensions.Localization;
using Melteria.Masterdata;

using Microsoft.EntityFrameworkCore;

using Volo.Abp.Application.Dtos;

namespace Melteria.Masterdata.Currency;
public class CurrencyAppService : MasterdataAppService<CurrencyGetListDto, CurrencyDto>, ICurrencyAppService
{
    private CurrencyManager _currencyManager =>
        LazyServiceProvider.LazyGetRequiredService<CurrencyManager>();

    public CurrencyAppService(IStringLocalizer<MasterdataResource> localizer)
         : base(localizer)
    {
    }

    public async Task<ResultDto<CurrencyDto>> GetAsync(Guid id)
    {
        var result = await _currencyManager.GetAsync(id);

        var dto = result.Value.ToCurrencyDto();

        return Result.Ok(dto).ToResultDto();
    }

    /// <summary>
    /// This overrides the base listing. The count runs on the filtered query before ApplySorting
    /// and ApplyPaging, so TotalCount is the full match count while Items holds at most
    /// MaxResultCount entries.
    /// </summary>
    public override async Task<ResultDto<PagedResultDto<CurrencyDto>>> GetListAsync(CurrencyGetListDto input)
    {
        var queryResult = await _currencyManager.CreateFilteredQuery(input.ToCurrencyCreateFilteredQueryArgs());

        var filteredQuery = queryResult.Value;

        var totalCount = await AsyncExecuter.CountAsync(filteredQuery);

        filteredQuery = filteredQuery.ApplySorting(input.Sorting).ApplyPaging(input.SkipCount, input.MaxResultCount);

        var result =  await AsyncExecuter.ToListAsync(filteredQuery);

        var pagedResult=new PagedResultDto<CurrencyDto>();
        pagedResult.Items = result.Select(x => x.ToCurrencyDto()).ToList();
        pagedResult.TotalCount = totalCount;

        return Result.Ok(pagedResult).ToResultDto();
    }

    /// <summary>
    /// Each currency from the manager's queryable becomes a SelectTwoDto keyed by Id, with Name as
    /// its Text. The Select is part of the EF Core query, so the projection is translated into the
    /// query and not run on loaded entities.
    /// </summary>
    public async Task<ResultDto<List<Masterdata.PagedResultToSelectTwo.SelectTwoDto<Guid>>>> GetCurrenciesSelectTwoListAsync()
    {
          var queryResult = await _currencyManager.GetQueryableAsync();
            var filteredQuery = queryResult.Value;

            var results = await filteredQuery
                .Select(c => new Masterdata.PagedResultToSelectTwo.SelectTwoDto<Guid>(c.Id) { Text = c.Name })
                .ToListAsync();
            return Result.Ok(results).ToResultDto();
    }

    public async Task<ResultDto<CurrencyDto>> CreateAsync(CreateUpdateCurrencyDto input)
    {
        // The create args are filled inline here, not through a mapper method, and the Id comes
        // from ABP's GuidGenerator.
        var currency = CurrencyEntity.Create(new CreateCurrencyArgs
            {
                Id = GuidGenerator.Create(),
                Code = input.Code,
                Name = input.Name,
                SecondaryLanguageName = input.SecondaryLanguageName,
                Description = input.Description,
                IsActive = input.IsActive
            });

        Result<CurrencyEntity> createResult =
            await _currencyManager.CreateAsync(currency);

        if (createResult.IsFailed)
        {
            return Result.Fail<CurrencyDto>(createResult.Errors).ToResultDto();
        }

        // This line runs only on success, so ValueOrDefault holds the created entity.
        return Result.Ok(createResult!.ValueOrDefault.ToCurrencyDto()).ToResultDto();
    }

    public async Task<ResultDto<CurrencyDto>> UpdateAsync(Guid id, CreateUpdateCurrencyDto input)
    {
        var getResult =  await _currencyManager.GetAsync(id);

        var entity = getResult.Value;

        // The route id selects the entity, and the input's fields reach it through
        // UpdateCurrencyArgs, which has no Id.
        var updateResult = await _currencyManager.UpdateAsync(entity, input.ToUpdateCurrencyArgs());

        if (updateResult.IsFailed)
        {
            return Result.Fail<CurrencyDto>(updateResult.Errors).ToResultDto();
        }

        return Result.Ok(updateResult.ValueOrDefault.ToCurrencyDto()).ToResultDto();
    }
    public async Task<ResultDto> DeleteAsync(Guid id)
    {
        // Nothing from the manager call is inspected: success is returned once the call completes,
        // and any exception it throws propagates to the caller.
        await _currencyManager.DeleteAsync(id);

        return Result.Ok().ToResultDto();
    }
}
