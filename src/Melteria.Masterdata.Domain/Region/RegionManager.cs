/*
 * Queries and updates regions, and pushes a renamed city, state or country into every region that
 * holds a copy of it.
 */
using FluentResults;
using Volo.Abp.Domain.Repositories;

namespace Melteria.Masterdata.Region;

public class RegionManager(IRepository<RegionEntity, Guid> repository) : MasterdataManager<RegionEntity>(repository)
{
    /// <summary>
    /// A null city id or a blank name skips that filter; the name matches by substring.
    /// </summary>
    public async Task<Result<IQueryable<RegionEntity>>> GetQueryableByCityIdAsync(Guid? cityId, string regionName)
        => Result.Ok((await Repository.GetQueryableAsync())
            .WhereIf(cityId.HasValue, r => r.City.CityId == cityId)
            .WhereIf(!string.IsNullOrWhiteSpace(regionName), r => r.RegionName.Contains(regionName)));

    /// <summary>
    /// Only the region name changes; the city, state and country copies stay as they were.
    /// </summary>
    public async Task<Result<RegionEntity>> UpdateAsync(RegionEntity region, string regionName)
    {
        region.SetRegionName(regionName);
        return Result.Ok(await Repository.UpdateAsync(region));
    }

    public Task<Result<List<RegionEntity>>> GetAllByCityIdAsync(Guid cityId) => GetAllAsync(r => r.City.CityId == cityId);

    /// <summary>
    /// Selects regions by the copied city id and rewrites only the copied name, so the id link is
    /// kept.
    /// </summary>
    public Task<Result> UpdateRegionsCityNameAsync(Guid cityId, string cityName)
        => UpdateAllAsync(r => r.City.CityId == cityId, r => r.SetCityName(cityName));

    public Task<Result<List<RegionEntity>>> GetAllByStateIdAsync(Guid stateId) => GetAllAsync(r => r.State.StateId == stateId);

    /// <summary>
    /// The state and country variants work the same way on their own copies.
    /// </summary>
    public Task<Result> UpdateRegionsStateNameAsync(Guid stateId, string stateName)
        => UpdateAllAsync(r => r.State.StateId == stateId, r => r.SetStateName(stateName));

    public Task<Result<List<RegionEntity>>> GetAllByCountryIdAsync(Guid countryId) => GetAllAsync(r => r.Country.CountryId == countryId);

    public Task<Result> UpdateRegionsCountryNameAsync(Guid countryId, string countryName)
        => UpdateAllAsync(r => r.Country.CountryId == countryId, r => r.SetCountryName(countryName));
}
