/*
 * Modality service: CRUD, a select list, lookup by group ids, a stream export, and two questioner
 * calls that return unwrapped results.
 */
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;
using Volo.Abp.Content;

namespace Melteria.Masterdata.Modality;

public interface IModalityAppService : IMasterdataAppService<ModalityDto, ModalityGetListDto, CreateUpdateModalityDto>
{
    Task<ResultDto<List<SelectTwoDto<Guid>>>> GetModalitiesSelectTwoListAsync();
    Task<ResultDto<List<ModalityDto>>> GetListByModalityGroupAsync(List<Guid> modalityGroupIds);
    Task<IRemoteStreamContent> ExportAsync(ModalityGetListDto input);
    /// <summary>
    /// Returns a bare bool instead of ResultDto.
    /// </summary>
    Task<bool> RemoveQuestionerModalityAsync(Guid id);
    Task<List<Guid>> GetQuestionerModalityFileIdAsync(List<Guid> ModalityIds);
}
