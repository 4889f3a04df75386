/*
 * Cancel-reason contracts: each reason carries separate flags for orders and for reservations.
 */
using Melteria.Masterdata.PagedResultToSelectTwo;
using Volo.Abp.Application.Dtos;

namespace Melteria.Masterdata.CancelReason;

public record CancelReasonDto(Guid Id, string Text, bool AvaliableInOrder, bool AvaliableInReservation);

public class CreateUpdateCancelReasonDto
{
    public string Text { get; set; }
    public bool AvaliableInOrder { get; set; }
    public bool AvaliableInReservation { get; set; }
}

public class CancelReasonGetListDto : PagedAndSortedResultRequestDto
{
    /// <summary>
    /// Non-nullable, so an omitted value arrives as false.
    /// </summary>
    public bool IsOrder { get; set; }
}

public interface ICancelReasonAppService : ILookupAppService<CancelReasonDto, CancelReasonGetListDto, CreateUpdateCancelReasonDto>
{
    /// <summary>
    /// Takes the same order-or-reservation switch as the list filter.
    /// </summary>
    Task<List<SelectTwoDto<Guid>>> GetSelectTwoListAsync(bool isOrder);
}
