/*
 * Service group contracts: the read model, a create input reusing the shared lookup shape, a
 * create-only service, and an export row built on the shared export base.
 */
using Melteria.Shared.Common;
using Volo.Abp.Application.Services;

namespace Melteria.Masterdata.ServiceGroup;

public record ServiceGroupDto(Guid Id, string Code, string Name, string SecondaryLanguageName, string Description, bool IsActive);

public class CreateUpdateServiceGroupDto : CreateUpdateLookupDto;

public interface IServiceGroupAppService : IApplicationService
{
    Task<ResultDto<ServiceGroupDto>> CreateAsync(CreateUpdateServiceGroupDto input);
}

public class ExportServiceGroupToExcelDto : ExportToExcelBaseDto;
