/*
 * Country service: generic CRUD plus a select list whose method name has no Async suffix.
 */
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;

namespace Melteria.Masterdata.Country;

public interface ICountryAppService : IMasterdataAppService<CountryDto, CountryGetListDto, CreateUpdateCountryDto>
{
    Task<ResultDto<List<SelectTwoDto<Guid>>>> GetCountriesSelectTwoList();
}
