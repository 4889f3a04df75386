/*
 * Discount-reason contracts that hold only Text. The service uses ILookupAppService, so its
 * results, including the select list, come back unwrapped rather than in ResultDto.
 */
using Melteria.Masterdata.PagedResultToSelectTwo;
using Volo.Abp.Application.Dtos;

namespace Melteria.Masterdata.DiscountReason;

public record DiscountReasonDto(Guid Id, string Text);

public class CreateUpdateDiscountReasonDto
{
    public string Text { get; set; }
}

public class DiscountReasonGetListDto : PagedAndSortedResultRequestDto
{
    public string Text { get; set; }
}

public interface IDiscountReasonAppService : ILookupAppService<DiscountReasonDto, DiscountReasonGetListDto, CreateUpdateDiscountReasonDto>
{
    Task<List<SelectTwoDto<Guid>>> GetSelectTwoListAsync();
}
