/*
 * Immutable handler id and name pair used as input for request type handlers.
 */
namespace Melteria.Masterdata.Args.RequestHandlers;

public record RequestHandlerValueObjectArgs(Guid HandlerId, string HandlerName);
