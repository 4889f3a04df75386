using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;

namespace Melteria.Masterdata.ServiceType;

public record ServiceTypeDto(Guid Id, string Code, string Name, string SecondaryLanguageName, string Description, bool IsActive);

public class CreateUpdateServiceTypeDto : CreateUpdateCodeNameDto;

public class ServiceTypeGetListDto : CodeNameGetListDto;

public interface IServiceTypeAppService : IResultLookupAppService<ServiceTypeDto, ServiceTypeGetListDto, CreateUpdateServiceTypeDto>
{
    Task<ResultDto<List<SelectTwoDto<Guid>>>> GetServiceTypesSelectTwoListAsync();
}
