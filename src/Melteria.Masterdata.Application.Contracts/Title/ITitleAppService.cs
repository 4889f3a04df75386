/*
 * Title service: masterdata CRUD, a title dropdown, and the id of a default title returned as a
 * bare Guid.
 */
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;

namespace Melteria.Masterdata.Title;

public interface ITitleAppService : IMasterdataAppService<TitleDto, TitleGetListDto, CreateUpdateTitleDto>
{
    Task<ResultDto<List<SelectTwoDto<Guid>>>> GetTitlesSelectTwoListAsync();
    Task<Guid> GetDefaultTitleAsync();
}
