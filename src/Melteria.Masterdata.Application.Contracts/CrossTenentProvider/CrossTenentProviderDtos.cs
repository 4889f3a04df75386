/*
 * Cross-tenant provider contracts: each entry links a CrossTenantId to Arabic and English names
 * and an active flag, and the service is plain generic CRUD with nothing added.
 */
using Volo.Abp.Application.Dtos;

namespace Melteria.Masterdata.CrossTenentProvider;

public record CrossTenentProviderDto(Guid Id, Guid CrossTenantId, string NameArabic, string NameEnglish, bool IsActive);

public class CreateUpdateCrossTenentProviderDto
{
    public Guid CrossTenantId { get; set; }
    public string NameArabic { get; set; }
    public string NameEnglish { get; set; }
    public bool IsActive { get; set; }
}

public class CrossTenentProviderGetListDto : PagedAndSortedResultRequestDto
{
    /// <summary>
    /// Takes a list of tenant ids and a nullable IsActive, so a request can leave either unset.
    /// </summary>
    public List<Guid> CrossTenentIds { get; set; }
    public string NameArabic { get; set; }
    public string NameEnglish { get; set; }
    public bool? IsActive { get; set; }
}

public interface ICrossTenentProviderAppService : IMasterdataAppService<CrossTenentProviderDto, CrossTenentProviderGetListDto, CreateUpdateCrossTenentProviderDto>;
