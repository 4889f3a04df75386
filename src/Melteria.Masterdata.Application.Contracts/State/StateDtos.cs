/*
 * State types keep both the country id and its name, so create and update send the name alongside
 * the id.
 */
using Volo.Abp.Application.Dtos;

namespace Melteria.Masterdata.State;

public record StateDto(Guid Id, string StateName, Guid CountryId, string CountryName);

public class CreateUpdateStateDto
{
    public string StateName { get; set; }
    public Guid CountryId { get; set; }
    public string CountryName { get; set; }
}

public class StateGetListDto : PagedAndSortedResultRequestDto
{
    public Guid? CountryId { get; set; }
    public string StateName { get; set; }
}
