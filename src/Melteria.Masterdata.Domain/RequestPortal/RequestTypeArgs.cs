/*
 * One args class serves both create and update of a request type handler, and a second class holds
 * the optional list filters.
 */
using Melteria.Masterdata.Enums;

namespace Melteria.Masterdata.Args.RequestHandlers;

public class CreateUpdateRequestTypeHandlerArgs
{
    /// <summary>
    /// Used only at creation; an update leaves the entity id untouched.
    /// </summary>
    public Guid Id { get; set; }
    public string Name { get; set; }
    public RequestHandlerTypeEnum RequestHandlerType { get; set; }
    public List<RequestHandlerValueObjectArgs> RequestHandlerValueObjectArgs { get; set; }
    public Guid BranchId { get; set; }
    public string RequestType { get; set; }
}

public class RequestTypeCreateFilteredQueryArgs
{
    public string Name { get; set; }
    public RequestHandlerTypeEnum? RequestHandlerType { get; set; }
    public Guid? BranchId { get; set; }
    public string RequestType { get; set; }
}
