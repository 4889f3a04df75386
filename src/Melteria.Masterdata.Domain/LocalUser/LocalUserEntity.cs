/*
 * Keeps a local record of a user with its roles and an in-memory list of log entries. Roles and
 * Logs start empty, so reads and AddLog need no null check. LocalUserLog is an immutable snapshot
 * of the user's fields, plus who acted, which action and when; its Create only forwards to the
 * constructor. The repository interface adds a queryable read without change tracking.
 */
using Melteria.Masterdata.Enums;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Melteria.Masterdata;

public class LocalUserEntity : AggregateRoot<Guid>
{
    public Guid? TenantId { get; set; }
    public string UserName { get; set; }
    public string Name { get; set; }
    public string Surname { get; set; }
    public string Email { get; set; }
    public string PhoneNumber { get; set; }
    public bool IsActive { get; set; }
    public string[] Roles { get; set; } = [];
    public string ExtensionNumber { get; set; }
    public Guid? CreatorId { get; set; }
    public Guid? LastModifierId { get; set; }
    public int EntityVersion { get; set; }
    public DateTime CreationTime { get; private set; }
    public List<LocalUserLog> Logs { get; private set; } = [];

    public LocalUserEntity()
    {
    }

    public LocalUserEntity(Guid id) : base(id)
    {
    }

    /// <summary>
    /// Only appends; entries are never deduplicated or trimmed.
    /// </summary>
    public void AddLog(LocalUserLog log) => Logs.Add(log);
}

public record LocalUserLog(Guid UserId, string UserName, string Name, string Surname, string Email, string PhoneNumber, bool IsActive,
    Guid? CreatorId, string CreatorUserName, LocalUserActionType Action, string ActionDescription, DateTime CreationTime)
{
    public static LocalUserLog Create(Guid userId, string userName, string name, string surname, string email, string phoneNumber, bool isActive,
        Guid? creatorId, string creatorUserName, LocalUserActionType action, string actionDescription, DateTime creationTime)
        => new(userId, userName, name, surname, email, phoneNumber, isActive, creatorId, creatorUserName, action, actionDescription, creationTime);
}

public interface ILocalUserRepository : IRepository<LocalUserEntity, Guid>
{
    Task<IQueryable<LocalUserEntity>> GetQueryableWithNoTrackingAsync();
}
