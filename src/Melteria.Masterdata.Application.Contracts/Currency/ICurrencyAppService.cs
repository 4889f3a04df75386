/*
 * Currency service: the generic masterdata CRUD with one wrapped select-list query added.
 */
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;

namespace Melteria.Masterdata.Currency;

public interface ICurrencyAppService : IMasterdataAppService<CurrencyDto, CurrencyGetListDto, CreateUpdateCurrencyDto>
{
    Task<ResultDto<List<SelectTwoDto<Guid>>>> GetCurrenciesSelectTwoListAsync();
}
