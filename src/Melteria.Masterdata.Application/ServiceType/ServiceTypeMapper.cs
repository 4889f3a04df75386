/*
 * Extension methods that copy service type fields, one by one, from the entity to its DTO and from
 * the list request and the create/update DTO to the manager's filter and update argument objects.
 */
using Melteria.Masterdata.Args.ServiceType;

namespace Melteria.Masterdata.ServiceType;

public static class ServiceTypeMapper
{
    // to dto
    public static ServiceTypeDto ToServiceTypeDto(this ServiceTypeEntity source) => new(
        source.Id,
        source.Code,
        source.Name,
        source.SecondaryLanguageName,
        source.Description,
        source.IsActive
        );

    // to args commands
    public static ServiceTypeCreateFilteredQueryArgs
        ToServiceTypeCreateFilteredQueryArgs(this ServiceTypeGetListDto source) => new()
        {
            Code = source.Code,
            Name = source.Name,
            SecondaryLanguageName = source.SecondaryLanguageName,
            Description = source.Description,
            IsActive = source.IsActive
        };

    /// <summary>
    /// No Id is copied, because the caller passes the already loaded entity to the manager together
    /// with these args.
    /// </summary>
    public static UpdateServiceTypeArgs ToUpdateServiceTypeArgs(
        this CreateUpdateServiceTypeDto source) => new()
        {
            Code = source.Code,
            Name = source.Name,
            SecondaryLanguageName = source.SecondaryLanguageName,
            Description = source.Description,
            IsActive = source.IsActive
        };
}
