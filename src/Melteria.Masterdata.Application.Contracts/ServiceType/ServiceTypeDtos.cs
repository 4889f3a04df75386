/*
 * Service types reuse the shared lookup create and filter shapes. Their service adds a dropdown
 * list to the standard masterdata CRUD contract.
 */
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;

namespace Melteria.Masterdata.ServiceType;

public record ServiceTypeDto(Guid Id, string Code, string Name, string SecondaryLanguageName, string Description, bool IsActive);

public class CreateUpdateServiceTypeDto : CreateUpdateLookupDto;

public class ServiceTypeGetListDto : LookupGetListDto;

public interface IServiceTypeAppService : IMasterdataAppService<ServiceTypeDto, ServiceTypeGetListDto, CreateUpdateServiceTypeDto>
{
    Task<ResultDto<List<SelectTwoDto<Guid>>>> GetServiceTypesSelectTwoListAsync();
}
