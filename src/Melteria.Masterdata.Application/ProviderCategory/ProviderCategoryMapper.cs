/*
 * Extension methods that copy provider-category data between entities, DTOs and the argument
 * objects the manager takes, field for field with no conversion. One shared create/update DTO
 * feeds both the create and the update args; only the create args carry an id, which the caller
 * supplies.
 */
using Melteria.Masterdata.Args.ProviderCategory;
using System;

namespace Melteria.Masterdata.ProviderCategory;

public static class ProviderCategoryMapper
{

    /// <summary>
    /// Positional constructor, so argument order must follow the DTO constructor's parameter order.
    /// </summary>
    public static ProviderCategoryDto ToProviderCategoryDto(this ProviderCategoryEntity source) =>
        new ProviderCategoryDto(source.Id, source.Code, source.Name, source.SecondaryLanguageName, source.Description, source.IsActive);

    /// <summary>
    /// Only the filter fields are copied; the service applies sorting and paging to the resulting
    /// query itself.
    /// </summary>
    public static ProviderCategoryCreateFilteredQueryArgs ToProviderCategoryCreateFilteredQueryArgs(this ProviderCategoryGetListDto source) =>
     new ProviderCategoryCreateFilteredQueryArgs()
     {
         Code=source.Code,
         Name= source.Name,
         SecondaryLanguageName= source.SecondaryLanguageName,
         Description= source.Description,
         IsActive=source.IsActive,
     };

    /// <summary>
    /// No id here, since the service loads the entity to update by id separately.
    /// </summary>
    public static UpdateProviderCategoryArgs ToUpdateProviderCategoryArgs(this CreateUpdateProviderCategoryDto source) =>
         new UpdateProviderCategoryArgs()
         {
             Code = source.Code,
             Name = source.Name,
             SecondaryLanguageName = source.SecondaryLanguageName,
             Description = source.Description,
             IsActive = source.IsActive,
         };
    /// <summary>
    /// The service passes a freshly generated Guid as the id.
    /// </summary>
    public static CreateProviderCategoryArgs ToCreateProviderCategoryArgs(this CreateUpdateProviderCategoryDto source, Guid id) =>
      new CreateProviderCategoryArgs()
      {
          Id=id,
          Code = source.Code,
          Name = source.Name,
          SecondaryLanguageName = source.SecondaryLanguageName,
          Description = source.Description,
          IsActive = source.IsActive,
      };

        }
