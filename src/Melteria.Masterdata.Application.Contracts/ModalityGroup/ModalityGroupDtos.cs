/*
 * Declares the modality group read model and a lookup contract that returns groups as id-and-text
 * dropdown items inside a ResultDto.
 */
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;
using Volo.Abp.Application.Services;

namespace Melteria.Masterdata.ModalityGroup;

public record ModalityGroupDto(Guid Id, string Name);

public interface IModalityGroupLookupAppService : IApplicationService
{
    Task<ResultDto<List<SelectTwoDto<Guid>>>> GetModalityGroupsSelectTwoListAsync();
}
