/*
 * Country aggregate with a single name, plus the id-and-name record that CityEntity embeds as its
 * copy of a country.
 */
using Volo.Abp.Domain.Entities;

namespace Melteria.Masterdata.Country;

public class CountryEntity : AggregateRoot<Guid>
{
    public string CountryName { get; private set; }

    private CountryEntity()
    {
    }

    public static CountryEntity Create(Guid id, string countryName) => new() { Id = id, CountryName = countryName };

    public void SetCountryName(string countryName) => CountryName = countryName;
}

public record CountryValueObject(Guid CountryId, string CountryName);
