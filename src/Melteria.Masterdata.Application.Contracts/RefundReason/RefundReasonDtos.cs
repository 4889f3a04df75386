/*
 * Refund reasons are plain text entries with their own CRUD contract instead of the shared
 * masterdata one. Only the list call wraps its result in ResultDto, and the others return values
 * directly.
 */
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Melteria.Masterdata.RefundReason;

public record RefundReasonDto(Guid Id, string Text);

public class CreateUpdateRefundReasonDto
{
    public string Text { get; set; }
}

public class RefundReasonGetListDto : PagedAndSortedResultRequestDto
{
    public string Text { get; set; }
}

public interface IRefundReasonAppService : IApplicationService
{
    /// <summary>
    /// Returns the bare DTO, so a failed lookup cannot come back as a ResultDto error list.
    /// </summary>
    Task<RefundReasonDto> GetAsync(Guid id);
    Task<ResultDto<PagedResultDto<RefundReasonDto>>> GetListAsync(RefundReasonGetListDto input);
    Task<RefundReasonDto> CreateAsync(CreateUpdateRefundReasonDto input);
    Task<RefundReasonDto> UpdateAsync(Guid id, CreateUpdateRefundReasonDto input);
    Task<List<SelectTwoDto<Guid>>> GetSelectTwoListAsync();
    Task DeleteAsync(Guid id);
}
