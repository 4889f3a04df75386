/*
 * Service price contracts under the standard masterdata CRUD contract. A price has an active flag,
 * a cross-tenant id and a free-text type, and every field is optional in the list filter.
 */
using Volo.Abp.Application.Dtos;

namespace Melteria.Masterdata.ServicePrice;

public record ServicePriceDto(Guid Id, bool IsActive, Guid CrossTenantId, decimal Price, string Type);

public class CreateUpdateServicePriceDto
{
    public bool IsActive { get; set; }
    public Guid CrossTenantId { get; set; }
    public decimal Price { get; set; }
    public string Type { get; set; }
}

public class ServicePriceGetListDto : PagedAndSortedResultRequestDto
{
    public bool? IsActive { get; set; }
    public Guid? CrossTenantId { get; set; }
    public decimal? Price { get; set; }
    public string Type { get; set; }
}

public interface IServicePriceAppService : IMasterdataAppService<ServicePriceDto, ServicePriceGetListDto, CreateUpdateServicePriceDto>;
