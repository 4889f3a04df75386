/*
 * Extension that maps a country entity to a DTO of its Id and name.
 */
namespace Melteria.Masterdata.Country;

public static class CountryMapper
{
    public static CountryDto ToCountryDto(this CountryEntity source) => new(source.Id, source.CountryName);
}
