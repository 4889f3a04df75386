/*
 * Nationality service: the shared masterdata CRUD contract plus the list of nationalities as
 * dropdown items.
 */
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;

namespace Melteria.Masterdata.Nationality;

public interface INationalityAppService : IMasterdataAppService<NationalityDto, NationalityGetListDto, CreateUpdateNationalityDto>
{
    Task<ResultDto<List<SelectTwoDto<Guid>>>> GetNationalitiesSelectTwoListAsync();
}
