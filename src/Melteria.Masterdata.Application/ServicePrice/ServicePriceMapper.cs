/*
 * Extension methods that copy service price fields, one by one and without conversion, between the
 * entity, the response DTO, the list request and the manager's create, update and filter argument
 * objects.
 */
using Melteria.Masterdata.Args.ServicePrice;

namespace Melteria.Masterdata.ServicePrice;

public static class ServicePriceMapper
{
    // to dto
    public static ServicePriceDto ToServicePriceDto(this ServicePriceEntity source) => new(
        source.Id,
        source.IsActive,
        source.CrossTenantId,
        source.Price,
        source.Type
        );

    // to args commands
    public static ServicePriceCreateFilteredQueryArgs
        ToServicePriceCreateFilteredQueryArgs(this ServicePriceGetListDto source) => new()
        {
            IsActive = source.IsActive,
            CrossTenantId = source.CrossTenantId,
            Price = source.Price,
            Type = source.Type
        };

    /// <summary>
    /// Update args carry no Id, because the caller picks the target entity separately.
    /// </summary>
    public static UpdateServicePriceArgs ToUpdateServicePriceArgs(
        this CreateUpdateServicePriceDto source) => new()
        {
            IsActive = source.IsActive,
            CrossTenantId = source.CrossTenantId,
            Price = source.Price,
            Type = source.Type
        };

    /// <summary>
    /// The caller supplies the Id, so create args built from the same DTO differ only by that
    /// value.
    /// </summary>
    public static CreateServicePriceArgs ToCreateServicePriceArgs(
        this CreateUpdateServicePriceDto source, Guid id) => new()
        {
            Id = id,
            IsActive = source.IsActive,
            CrossTenantId = source.CrossTenantId,
            Price = source.Price,
            Type = source.Type
        };
}
