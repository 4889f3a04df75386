/*
 * Request type contracts: each type has a handler kind, a list of handler id-name pairs and a
 * branch. The service adds a branch dropdown to the masterdata CRUD contract.
 */
using Melteria.Masterdata.Args.RequestHandlers;
using Melteria.Masterdata.Enums;
using Melteria.Shared.Common;
using Volo.Abp.Application.Dtos;

namespace Melteria.Masterdata.RequestPortal;

/// <summary>
/// Handlers come back as RequestTypeValueObjectDto, while input takes RequestHandlerValueObjectArgs
/// with the same two fields.
/// </summary>
public record RequestTypeDto(Guid Id, string Name, RequestHandlerTypeEnum RequestHandlerType, List<RequestTypeValueObjectDto> RequestHandlerValueObject,
    Guid BranchId, string BranchName, string RequestType);

public record RequestTypeValueObjectDto(Guid HandlerId, string HandlerName);

public class CreateUpdateRequestTypeHandlerDto
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public RequestHandlerTypeEnum RequestHandlerType { get; set; }
    /// <summary>
    /// Starts empty rather than null, so an input without handlers still has a usable list.
    /// </summary>
    public List<RequestHandlerValueObjectArgs> RequestHandlerValueObject { get; set; } = [];
    public Guid BranchId { get; set; }
    public string RequestType { get; set; }
}

public class RequestTypeGetListDto : PagedAndSortedResultRequestDto
{
    public string Name { get; set; }
    public RequestHandlerTypeEnum? RequestHandlerType { get; set; }
    public Guid? BranchId { get; set; }
    public string RequestType { get; set; }
}

public interface IRequestTypeAppService : IMasterdataAppService<RequestTypeDto, RequestTypeGetListDto, CreateUpdateRequestTypeHandlerDto>
{
    Task<ResultDto<List<PagedResultToSelectTwo.SelectTwoDto<Guid>>>> GetBranchSelectTwoList();
}
