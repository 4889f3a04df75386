/*
 * Creates a service group from the input with a new id, passes it to ServiceGroupManager, and
 * returns the manager's outcome as a ResultDto.
 */
using Melteria.Masterdata.Args.ServiceGroup;
using Melteria.Shared.Common;

namespace Melteria.Masterdata.ServiceGroup;

public class ServiceGroupAppService : ApplicationService, IServiceGroupAppService
{
    private ServiceGroupManager _serviceGroupManager => LazyServiceProvider.LazyGetRequiredService<ServiceGroupManager>();

    public async Task<ResultDto<ServiceGroupDto>> CreateAsync(CreateUpdateServiceGroupDto input)
    {
        var serviceGroup = ServiceGroupEntity.Create(new CreateServiceGroupArgs
        {
            Id = GuidGenerator.Create(),
            Code = input.Code,
            Name = input.Name,
            SecondaryLanguageName = input.SecondaryLanguageName,
            Description = input.Description,
            IsActive = input.IsActive,
        });
        var result = await _serviceGroupManager.CreateAsync(serviceGroup);
        // On failure Map keeps the errors, and Value stays default because ToResultDto reads
        // ValueOrDefault.
        return result.Map(x => x.ToServiceGroupDto()).ToResultDto();
    }
}
