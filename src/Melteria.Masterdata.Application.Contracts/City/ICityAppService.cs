/*
 * City service: generic CRUD plus a select list that requires a state id.
 */
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;

namespace Melteria.Masterdata.City;

public interface ICityAppService : IMasterdataAppService<CityDto, CityGetListDto, CreateUpdateCityDto>
{
    Task<ResultDto<List<SelectTwoDto<Guid>>>> GetCitiesSelectTwoListByStateIdAsync(Guid stateId);
}
