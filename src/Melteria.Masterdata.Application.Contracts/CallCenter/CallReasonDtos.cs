/*
 * Call-center lookup contracts. CallCenterDto, its create and update input and its paged filter
 * are shared bases; reasons and sub-reasons derive from them, and a sub-reason adds its parent
 * reason's id. Both services return bare results through ILookupAppService rather than ResultDto
 * wrappers.
 */
using Melteria.Masterdata.PagedResultToSelectTwo;
using Volo.Abp.Application.Dtos;

namespace Melteria.Masterdata.CallCenter;

public class CallCenterDto
{
    public Guid Id { get; set; }
    public string Text { get; set; }
    public string Comment { get; set; }
}

public class CreateUpdateCallCenterDto
{
    public string Text { get; set; }
    public string Comment { get; set; }
}

public class CallCenterGetListDto : PagedAndSortedResultRequestDto
{
    public string Filter { get; set; }
}

public class CallReasonDto : CallCenterDto;

public class CreateUpdateCallReasonDto : CreateUpdateCallCenterDto;

public class CallReasonGetListDto : CallCenterGetListDto;

public class CallSubReasonDto : CallCenterDto
{
    public Guid CallReasonId { get; set; }
    public string CallReasonText { get; set; }
}

public class CreateUpdateCallSubReasonDto : CreateUpdateCallCenterDto
{
    public Guid CallReasonId { get; set; }
}

/// <summary>
/// The nullable CallReasonId lets a list request leave the parent unset.
/// </summary>
public class CallSubReasonGetListDto : CallCenterGetListDto
{
    public Guid? CallReasonId { get; set; }
}

public interface ICallReasonAppService : ILookupAppService<CallReasonDto, CallReasonGetListDto, CreateUpdateCallReasonDto>
{
    Task<List<SelectTwoDto<Guid>>> GetCallReasonsSelectTwoListAsync();
}

public interface ICallSubReasonAppService : ILookupAppService<CallSubReasonDto, CallSubReasonGetListDto, CreateUpdateCallSubReasonDto>
{
    /// <summary>
    /// Unlike the reason select list, this one needs a parent reason id.
    /// </summary>
    Task<List<SelectTwoDto<Guid>>> GetCallSubReasonsSelectTwoListAsync(Guid callReasonId);
}
