/*
 * A region keeps its own name plus copies of the id and name of its city, state and country as
 * value objects. After creation only the names change: each setter builds a new value object with
 * a with-expression, which keeps the id.
 */
using Melteria.Masterdata.City;
using Melteria.Masterdata.Country;
using Melteria.Masterdata.State;
using Volo.Abp.Domain.Entities;

namespace Melteria.Masterdata.Region;

public class RegionEntity : AggregateRoot<Guid>
{
    public string RegionName { get; private set; }
    public CityValueObject City { get; private set; }
    public StateValueObject State { get; private set; }
    public CountryValueObject Country { get; private set; }

    private RegionEntity()
    {
    }

    public static RegionEntity Create(Guid id, string regionName, Guid cityId, string cityName, Guid stateId, string stateName, Guid countryId, string countryName)
        => new()
        {
            Id = id,
            RegionName = regionName,
            City = new CityValueObject(cityId, cityName),
            State = new StateValueObject(stateId, stateName),
            Country = new CountryValueObject(countryId, countryName),
        };

    public void SetRegionName(string regionName) => RegionName = regionName;

    /// <summary>
    /// Example: a city copy with some id and the name Old becomes a new copy with that same id and
    /// the name New.
    /// </summary>
    public void SetCityName(string cityName) => City = City with { CityName = cityName };

    public void SetStateName(string stateName) => State = State with { StateName = stateName };

    public void SetCountryName(string countryName) => Country = Country with { CountryName = countryName };
}
