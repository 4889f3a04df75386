/*
 * Identity-type service: CRUD, a select list, and an unwrapped Guid for the default identity type.
 */
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;

namespace Melteria.Masterdata.IdentityType;

public interface IIdentityTypeAppService : IMasterdataAppService<IdentityTypeDto, IdentityTypeGetListDto, CreateUpdateIdentityTypeDto>
{
    Task<ResultDto<List<SelectTwoDto<Guid>>>> GetIdentityTypesSelectTwoListAsync();
    Task<Guid> GetDefaultIdentityTypeAsync();
}
