/*
 * City contracts. The create input carries state and country names next to their ids, and listing
 * filters by an optional state and a name.
 */
using Volo.Abp.Application.Dtos;

namespace Melteria.Masterdata.City;

public record CityDto(Guid Id, string CityName, Guid StateId, string StateName, Guid CountryId, string CountryName);

public class CreateUpdateCityDto
{
    public string CityName { get; set; }
    public Guid StateId { get; set; }
    public string StateName { get; set; }
    public Guid CountryId { get; set; }
    public string CountryName { get; set; }
}

public class CityGetListDto : PagedAndSortedResultRequestDto
{
    public Guid? StateId { get; set; }
    public string CityName { get; set; }
}
