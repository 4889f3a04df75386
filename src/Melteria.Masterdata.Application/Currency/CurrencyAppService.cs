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
        var res = await _currencyManager.GetAsync(id);

        var dto = res.Value.ToCurrencyDto();

        return Result.Ok(dto).ToResultDto();
    }

    public override async Task<ResultDto<PagedResultDto<CurrencyDto>>> GetListAsync(CurrencyGetListDto input)
    {
        var queryResult = await _currencyManager.CreateFilteredQuery(input.ToCurrencyCreateFilteredQueryArgs());

        var filteredQuery = queryResult.Value;

        var totalCount = await AsyncExecuter.CountAsync(filteredQuery);

        filteredQuery = filteredQuery.ApplySorting(input.Sorting).ApplyPaging(input.SkipCount, input.MaxResultCount);

        var result =  await AsyncExecuter.ToListAsync(filteredQuery);

        var pResult=new PagedResultDto<CurrencyDto>();
        pResult.Items = result.Select(x => x.ToCurrencyDto()).ToList();
        pResult.TotalCount = totalCount;

        return Result.Ok(pResult).ToResultDto();
    }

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
        var currency = CurrencyEntity.Create(new CreateCurrencyArgs
            {
                Id = GuidGenerator.Create(),
                Code = input.Code,
                Name = input.Name,
                SecondaryLanguageName = input.SecondaryLanguageName,
                Description = input.Description,
                IsActive = input.IsActive
            });

        Result<CurrencyEntity> res =
            await _currencyManager.CreateAsync(currency);

        if (res.IsFailed)
        {
            return Result.Fail<CurrencyDto>(res.Errors).ToResultDto();
        }

        return Result.Ok(res!.ValueOrDefault.ToCurrencyDto()).ToResultDto();
    }

    public async Task<ResultDto<CurrencyDto>> UpdateAsync(Guid id, CreateUpdateCurrencyDto input)
    {
        var res =  await _currencyManager.GetAsync(id);

        var entity = res.Value;

        var resUpdate = await _currencyManager.UpdateAsync(entity, input.ToUpdateCurrencyArgs());

        if (resUpdate.IsFailed)
        {
            return Result.Fail<CurrencyDto>(resUpdate.Errors).ToResultDto();
        }

        return Result.Ok(resUpdate.ValueOrDefault.ToCurrencyDto()).ToResultDto();
    }
    public async Task<ResultDto> DeleteAsync(Guid id)
    {
        await _currencyManager.DeleteAsync(id);

        return Result.Ok().ToResultDto();
    }
}
