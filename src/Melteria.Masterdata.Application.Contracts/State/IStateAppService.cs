/*
 * State service: standard masterdata CRUD plus the states of one country as dropdown items.
 */
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;

namespace Melteria.Masterdata.State;

public interface IStateAppService : IMasterdataAppService<StateDto, StateGetListDto, CreateUpdateStateDto>
{
    Task<ResultDto<List<SelectTwoDto<Guid>>>> GetStatesSelectTwoListByCountryIdAsync(Guid countryId);
}
