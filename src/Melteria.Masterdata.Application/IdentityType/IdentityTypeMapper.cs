/*
 * Extension methods copy fields unchanged between identity type entities, DTOs and manager args;
 * the app service calls them to build query filters and update args and to shape results.
 */
using Melteria.Masterdata.Args.IdentityType;
using Melteria.Masterdata.IdentityType;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Content;
using Volo.Abp.Domain.Repositories;

namespace Melteria.Masterdata.IdentityType;

public static class IdentityTypeMapper
{
    public static IdentityTypeDto ToIdentityTypeDto(this IdentityTypeEntity source)
    {
        return new IdentityTypeDto(
            id: source.Id,
            code: source.Code,
            name: source.Name,
            secondaryLanguageName: source.SecondaryLanguageName,
            description: source.Description,
            isActive: source.IsActive
        );
    }
    /// <summary>
    /// Sorting, SkipCount and MaxResultCount are not copied; GetListAsync applies them after the
    /// manager builds the filtered query.
    /// </summary>
    public static IdentityTypeCreateFilteredQueryArgs ToIdentityTypeCreateFilteredQueryArgs(this IdentityTypeGetListDto source)
    {
        return new IdentityTypeCreateFilteredQueryArgs()
        {
            Code = source.Code,
            Name = source.Name,
            SecondaryLanguageName = source.SecondaryLanguageName,
            Description = source.Description,
            IsActive = source.IsActive
        };
    }
    /// <summary>
    /// No Id is set; UpdateAsync gives the manager the entity fetched by id alongside these args.
    /// </summary>
    public static UpdateIdentityTypeArgs ToUpdateIdentityTypeArgs(this CreateUpdateIdentityTypeDto source)
    {
        return new UpdateIdentityTypeArgs()
        {
            Code = source.Code,
            Name = source.Name,
            SecondaryLanguageName = source.SecondaryLanguageName,
            Description = source.Description,
            IsActive = source.IsActive
        };
    }
}
