/*
 * In-process message carrying a classification's id, code, name and optional tenant.
 */
namespace Melteria.Masterdata.LocalEventArgs;

public record ClassificationUpdatedLocalEto(Guid? TenantId, Guid ClassificationId, string ClassificationCode, string ClassificationName);
