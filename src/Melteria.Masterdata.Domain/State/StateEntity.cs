/*
 * A state aggregate holding its name and a copy of its country's id and name, which StateManager
 * refreshes when the country is renamed.
 */
using Melteria.Masterdata.Country;
using Volo.Abp.Domain.Entities;

namespace Melteria.Masterdata.State;

public class StateEntity : AggregateRoot<Guid>
{
    public string StateName { get; private set; }
    public CountryValueObject Country { get; private set; }

    private StateEntity()
    {
    }

    public static StateEntity Create(Guid id, string stateName, Guid countryId, string countryName)
        => new() { Id = id, StateName = stateName, Country = new CountryValueObject(countryId, countryName) };

    public void SetStateName(string stateName) => StateName = stateName;

    /// <summary>
    /// The with copy changes only CountryName and keeps CountryId.
    /// </summary>
    public void SetCountryName(string countryName) => Country = Country with { CountryName = countryName };
}

public record StateValueObject(Guid StateId, string StateName);
