/*
 * Region types carry the full city, state and country chain with both ids and names. Because of
 * this, callers send the names along with the ids on create or update.
 */
using Volo.Abp.Application.Dtos;

namespace Melteria.Masterdata.Region;

public record RegionDto(Guid Id, string RegionName, Guid CityId, string CityName, Guid StateId, string StateName, Guid CountryId, string CountryName);

public class CreateUpdateRegionDto
{
    public string RegionName { get; set; }
    public Guid CityId { get; set; }
    public string CityName { get; set; }
    public Guid StateId { get; set; }
    public string StateName { get; set; }
    public Guid CountryId { get; set; }
    public string CountryName { get; set; }
}

public class RegionGetListDto : PagedAndSortedResultRequestDto
{
    public Guid? CityId { get; set; }
    public string RegionName { get; set; }
}
