/*
 * Converts classification data between layers. Entities become read and export DTOs, and incoming
 * list-filter and create/update DTOs become the argument objects used by the domain side. Each
 * method copies fields one to one, with no checks or defaults.
 */
using Melteria.Masterdata.Args.Classification;

namespace Melteria.Masterdata.Classification;

public static class ClassificationMapper
{
    public static ClassificationDto ToClassificationDto(this ClassificationEntity source)
    {
        return new(source.Id, source.Code, source.Name, source.SecondaryLanguageName, source.Description, source.IsActive);
    }
    
    /// <summary>
    /// Filter fields pass through as given, including nulls. How an empty filter value narrows the
    /// query is decided where the args are consumed.
    /// </summary>
    public static ClassificationCreateFilteredQueryArgs ToClassificationCreateFilteredQueryArgs(this ClassificationGetListDto source)
    {
        return new ClassificationCreateFilteredQueryArgs
        {
            Code = source.Code,
            Name = source.Name,
            SecondaryLanguageName = source.SecondaryLanguageName,
            Description = source.Description,
            IsActive = source.IsActive,
        };
    }
    
    public static UpdateClassificationArgs ToUpdateClassificationArgs(this CreateUpdateClassificationDto source)
    {
        return new UpdateClassificationArgs
        {
            Code = source.Code,
            Name = source.Name,
            SecondaryLanguageName = source.SecondaryLanguageName,
            Description = source.Description,
            IsActive = source.IsActive,
        };
    }
    
    /// <summary>
    /// Export rows carry only Id and Name. Code, description and the active flag are left out.
    /// </summary>
    public static ExportClassificationToExcelDto ToExportClassificationToExcelDto(this ClassificationEntity source)
    {
        return new ExportClassificationToExcelDto
        {
            Id = source.Id,
            Name = source.Name,
        };
    }
}
