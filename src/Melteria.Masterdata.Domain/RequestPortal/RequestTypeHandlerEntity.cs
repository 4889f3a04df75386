/*
 * Maps a request type and branch to a list of handlers, and exposes a manager behind an interface
 * for querying and editing these mappings. Create sets the id and then reuses Update, which
 * replaces every field, including the whole handler list.
 */
using FluentResults;
using Melteria.Masterdata.Args.RequestHandlers;
using Melteria.Masterdata.Enums;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Melteria.Masterdata.RequestPortal;

public class RequestTypeHandlerEntity : AggregateRoot<Guid>, IUpdatable<CreateUpdateRequestTypeHandlerArgs>
{
    public string Name { get; private set; }
    public RequestHandlerTypeEnum RequestHandlerType { get; private set; }
    /// <summary>
    /// Replaced wholesale on each update; it starts empty so that Clear and AddRange work on a new
    /// entity.
    /// </summary>
    public List<RequestHandlerValueObject> requestHandlerValueObject { get; private set; } = [];
    public Guid BranchId { get; private set; }
    public string RequestType { get; private set; }

    private RequestTypeHandlerEntity()
    {
    }

    public static RequestTypeHandlerEntity Create(CreateUpdateRequestTypeHandlerArgs args)
    {
        var entity = new RequestTypeHandlerEntity { Id = args.Id };
        entity.Update(args);
        return entity;
    }

    public void Update(CreateUpdateRequestTypeHandlerArgs args)
    {
        Name = args.Name;
        RequestHandlerType = args.RequestHandlerType;
        BranchId = args.BranchId;
        RequestType = args.RequestType;
        // Clearing before adding makes the list equal to the args instead of growing it; a null
        // handler list makes Select throw after the list has been cleared and the other fields
        // assigned.
        requestHandlerValueObject.Clear();
        requestHandlerValueObject.AddRange(args.RequestHandlerValueObjectArgs.Select(h => new RequestHandlerValueObject(h.HandlerId, h.HandlerName)));
    }
}

public record RequestHandlerValueObject(Guid HandlerId, string HandlerName);

/// <summary>
/// GetAsync, CreateAsync and DeleteAsync are satisfied by the members inherited from EntityManager.
/// </summary>
public interface IRequestTypeManager
{
    Task<Result<RequestTypeHandlerEntity>> GetAsync(Guid id);
    Task<Result<IQueryable<RequestTypeHandlerEntity>>> CreateFilteredQuery(RequestTypeCreateFilteredQueryArgs args);
    Task<Result<RequestTypeHandlerEntity>> CreateAsync(RequestTypeHandlerEntity entity);
    Task<Result<RequestTypeHandlerEntity>> Update(RequestTypeHandlerEntity entity, CreateUpdateRequestTypeHandlerArgs args);
    Task<Result> DeleteAsync(Guid id);
}

public class RequestTypeManager(IRepository<RequestTypeHandlerEntity, Guid> repository)
    : EntityManager<RequestTypeHandlerEntity, CreateUpdateRequestTypeHandlerArgs>(repository), IRequestTypeManager
{
    /// <summary>
    /// Name matches by substring while RequestType must match exactly; blank strings and null ids
    /// or types skip their filter.
    /// </summary>
    public async Task<Result<IQueryable<RequestTypeHandlerEntity>>> CreateFilteredQuery(RequestTypeCreateFilteredQueryArgs args)
        => Result.Ok((await Repository.GetQueryableAsync())
            .WhereIf(!string.IsNullOrWhiteSpace(args.Name), r => r.Name.Contains(args.Name))
            .WhereIf(args.RequestHandlerType.HasValue, r => r.RequestHandlerType == args.RequestHandlerType)
            .WhereIf(args.BranchId.HasValue, r => r.BranchId == args.BranchId)
            .WhereIf(!string.IsNullOrWhiteSpace(args.RequestType), r => r.RequestType == args.RequestType));

    /// <summary>
    /// Maps the interface's Update name to the inherited UpdateAsync.
    /// </summary>
    public Task<Result<RequestTypeHandlerEntity>> Update(RequestTypeHandlerEntity entity, CreateUpdateRequestTypeHandlerArgs args) => UpdateAsync(entity, args);
}
