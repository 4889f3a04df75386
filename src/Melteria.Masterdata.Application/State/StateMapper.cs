/*
 * Maps a state entity to its DTO, taking the country id and name from the entity's Country.
 */
namespace Melteria.Masterdata.State;

public static class StateMapper
{
    public static StateDto ToStateDto(this StateEntity source) => new(source.Id, source.StateName, source.Country.CountryId, source.Country.CountryName);
}
