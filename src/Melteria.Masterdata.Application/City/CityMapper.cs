/*
 * Flattens a city entity and its nested state and country parts into a CityDto.
 */
namespace Melteria.Masterdata.City;

public static class CityMapper
{
    public static CityDto ToCityDto(this CityEntity source)
    {
        return new(source.Id, source.CityName, source.State.StateId, source.State.StateName, 
            source.Country.CountryId, source.Country.CountryName);
    }
}
