/*
 * Inputs for creating, updating and filtering cross-tenant provider records. The create args add
 * only the id to the update fields, and null or blank filter fields mean no filter.
 */
namespace Melteria.Masterdata.Args.CrossTenentProvider;

public class CreateCrossTenentProviderArgs : UpdateCrossTenentProviderArgs
{
    public Guid Id { get; set; }
}

public class UpdateCrossTenentProviderArgs
{
    public Guid CrossTenantId { get; set; }
    public string NameArabic { get; set; }
    public string NameEnglish { get; set; }
    public bool IsActive { get; set; }
}

public class CrossTenentProviderCreateFilteredQueryArgs
{
    public List<Guid> CrossTenentIds { get; set; }
    public string NameArabic { get; set; }
    public string NameEnglish { get; set; }
    public bool? IsActive { get; set; }
}
