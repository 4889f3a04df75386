/*
 * Extension methods that copy fields one to one between nationality entities, DTOs and the
 * manager's argument objects, with no validation or defaulting.
 */
using Melteria.Masterdata.Args.Nationality;

namespace Melteria.Masterdata.Nationality;

public static class NationalityMapper
{
    /// <summary>
    /// The argument order must match NationalityDto's positional parameters; swapping two string
    /// fields would compile but put values in the wrong fields.
    /// </summary>
    public static NationalityDto ToNationalityDto(this NationalityEntity source)
    {
        return new NationalityDto(
            source.Id,
            source.Code,
            source.Name,
            source.SecondaryLanguageName,
            source.Description,
            source.IsActive
            );
    }
    
    public static NationalityCreateFilteredQueryArgs ToNationalityCreateFilteredQueryArgs(this NationalityGetListDto source)
    {
        return new NationalityCreateFilteredQueryArgs
        {
          Code = source.Code,
          Name = source.Name,
          SecondaryLanguageName = source.SecondaryLanguageName,
          Description = source.Description,
          IsActive = source.IsActive,
        };
    }
    
     /// <summary>
     /// Used by UpdateAsync; the argument object has no Id because the update is applied to an
     /// entity the caller has already loaded.
     /// </summary>
     public static UpdateNationalityArgs ToUpdateNationalityArgs(this CreateUpdateNationalityDto source)
    {
        return new UpdateNationalityArgs
        {
            Code = source.Code,
            Name = source.Name,
            SecondaryLanguageName = source.SecondaryLanguageName,
            Description = source.Description,
            IsActive = source.IsActive,
        };
    }
}
