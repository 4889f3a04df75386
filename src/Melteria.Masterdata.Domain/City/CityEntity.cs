/*
 * City aggregate holding copies of its state and country ids and names as value objects, with
 * setters that rewrite those copies.
 */
using Melteria.Masterdata.Country;
using Melteria.Masterdata.State;
using Volo.Abp.Domain.Entities;

namespace Melteria.Masterdata.City;

public class CityEntity : AggregateRoot<Guid>
{
    public string CityName { get; private set; }
    public StateValueObject State { get; private set; }
    public CountryValueObject Country { get; private set; }
    /// <summary>
    /// Read through the value objects; Create always sets both, so they are set for every city made
    /// through it.
    /// </summary>
    public Guid StateId => State.StateId;
    public Guid CountryId => Country.CountryId;

    private CityEntity()
    {
    }

    public static CityEntity Create(Guid id, string cityName, Guid stateId, string stateName, Guid countryId, string countryName)
        => new() { Id = id, CityName = cityName, State = new StateValueObject(stateId, stateName), Country = new CountryValueObject(countryId, countryName) };

    public void SetCityName(string cityName) => CityName = cityName;

    /// <summary>
    /// Replaces the record with a copy holding the new name and the same StateId; SetCountryName
    /// does the same for the country.
    /// </summary>
    public void SetStateName(string stateName) => State = State with { StateName = stateName };

    public void SetCountryName(string countryName) => Country = Country with { CountryName = countryName };
}

public record CityValueObject(Guid CityId, string CityName);
