/*
 * Converts request type DTOs into the argument objects the domain layer takes, and converts
 * entities back into DTOs. Create and update args differ only in where the Id comes from. Turning
 * an entity into a DTO needs a branch name from the caller, since the entity stores only the
 * branch Id.
 */
using Melteria.Masterdata.Args.RequestHandlers;

using System;
using System.Linq;

namespace Melteria.Masterdata.RequestPortal;

public static class RequestTypeMapper
{
    /// <summary>
    /// The Id is supplied by the caller, a newly generated Guid on create, and any Id in the DTO is
    /// ignored.
    /// </summary>
    public static CreateUpdateRequestTypeHandlerArgs ToCreateRequestTypeArgs(this CreateUpdateRequestTypeHandlerDto source, Guid id)
    {
        return new CreateUpdateRequestTypeHandlerArgs()
        {
            Id = id,
            Name = source.Name,
            RequestHandlerType = source.RequestHandlerType,
            RequestHandlerValueObjectArgs = source.RequestHandlerValueObject,
            BranchId = source.BranchId,
            RequestType = source.RequestType
        };
    }
    /// <summary>
    /// On update the Id is copied from the DTO itself.
    /// </summary>
    public static CreateUpdateRequestTypeHandlerArgs ToUpdateRequestTypeArgs(this CreateUpdateRequestTypeHandlerDto source)
    {
        return new CreateUpdateRequestTypeHandlerArgs()
        {
            Id = source.Id,
            Name = source.Name,
            RequestHandlerType = source.RequestHandlerType,
            RequestHandlerValueObjectArgs = source.RequestHandlerValueObject,
            BranchId = source.BranchId,
            RequestType = source.RequestType
        };
    }

   

    public static RequestTypeValueObjectDto ToRequestTypeValueObjectDto(this RequestHandlerValueObject source)
    {
        return new RequestTypeValueObjectDto(
            source.HandlerId,
            source.HandlerName
            );
    }
    /// <summary>
    /// Each handler value object is mapped to its own DTO, and the caller passes branchName in
    /// because the entity carries only BranchId.
    /// </summary>
    public static RequestTypeDto ToRequestDto(this RequestTypeHandlerEntity source,string branchName)
    {
        return new RequestTypeDto(
            source.Id,
            source.Name,
            source.RequestHandlerType,
            source.requestHandlerValueObject.Select(x=>x.ToRequestTypeValueObjectDto()).ToList(),
            source.BranchId,
            branchName,
            source.RequestType
            );
    }
    /// <summary>
    /// Only filter fields are copied; sorting and paging stay on the list DTO and are applied to
    /// the query afterwards.
    /// </summary>
    public static RequestTypeCreateFilteredQueryArgs ToRequestTypeCreateFilteredQueryArgs(this RequestTypeGetListDto source)
    {
        return new()
        {
            Name = source.Name,
            RequestHandlerType = source.RequestHandlerType,
            BranchId = source.BranchId,
            RequestType = source.RequestType,
        };
    }
}
