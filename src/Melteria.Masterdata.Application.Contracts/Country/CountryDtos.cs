/*
 * Country contracts with a single CountryName field, used for create, read and name filtering.
 */
using Volo.Abp.Application.Dtos;

namespace Melteria.Masterdata.Country;

public record CountryDto(Guid Id, string CountryName);

public class CreateUpdateCountryDto
{
    public string CountryName { get; set; }
}

public class CountryGetListDto : PagedAndSortedResultRequestDto
{
    public string CountryName { get; set; }
}
