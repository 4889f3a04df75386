/*
 * Region service: standard masterdata CRUD plus the regions of one city as dropdown items.
 */
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;

namespace Melteria.Masterdata.Region;

public interface IRegionAppService : IMasterdataAppService<RegionDto, RegionGetListDto, CreateUpdateRegionDto>
{
    Task<ResultDto<List<SelectTwoDto<Guid>>>> GetRegionsSelectTwoListByCityIdAsync(Guid cityId);
}
