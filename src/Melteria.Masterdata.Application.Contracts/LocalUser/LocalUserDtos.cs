/*
 * Local-user read contracts. LocalUserDto and LocalUserLogDto are filled through primary
 * constructors and cannot be reassigned after construction; the log adds who made each change, the
 * kind of action and its time. Two request types page through users and through one user's log.
 * ILocalUserLookupAppService exposes those pages, select and autocomplete lists for physicians,
 * sales, technicians and request handlers, and a lookup by extension number.
 */
using Melteria.Masterdata.Enums;
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Melteria.Masterdata.LocalUser;

/// <summary>
/// The get-only properties are fixed at construction, but Roles is an array, so its elements can
/// still change through any shared reference.
/// </summary>
public class LocalUserDto(Guid id, string userName, string name, string surname, string email, string phoneNumber, bool isActive, string[] roles,
    string extensionNumber)
{
    public Guid Id { get; } = id;
    public string UserName { get; } = userName;
    public string Name { get; } = name;
    public string Surname { get; } = surname;
    public string Email { get; } = email;
    public string PhoneNumber { get; } = phoneNumber;
    public bool IsActive { get; } = isActive;
    public string[] Roles { get; } = roles;
    public string ExtensionNumber { get; } = extensionNumber;
}

public class LocalUserLogDto(Guid userId, string userName, string name, string surname, string email, string phoneNumber, bool isActive,
    Guid? creatorId, string creatorUserName, LocalUserActionType action, string actionDescription, DateTime creationTime)
{
    public Guid UserId { get; } = userId;
    public string UserName { get; } = userName;
    public string Name { get; } = name;
    public string Surname { get; } = surname;
    public string Email { get; } = email;
    public string PhoneNumber { get; } = phoneNumber;
    public bool IsActive { get; } = isActive;
    public Guid? CreatorId { get; } = creatorId;
    public string CreatorUserName { get; } = creatorUserName;
    public LocalUserActionType Action { get; } = action;
    public string ActionDescription { get; } = actionDescription;
    public DateTime CreationTime { get; } = creationTime;
}

/// <summary>
/// The three flags are non-nullable, so omitted values bind as false.
/// </summary>
public class LocalUserGetListDto : PagedAndSortedResultRequestDto
{
    public string SearchInput { get; set; }
    public bool ExcludePatients { get; set; }
    public bool OnlyActive { get; set; }
    public List<Guid> Ids { get; set; }
    public bool OnlyMedicalStaff { get; set; }
}

public class LocalUserLogGetListDto : PagedAndSortedResultRequestDto
{
    public Guid LocalUserId { get; set; }
}

public interface ILocalUserLookupAppService : IApplicationService
{
    /// <summary>
    /// These two return a bare PagedResultDto, unlike the ResultDto-wrapped queries below.
    /// </summary>
    Task<PagedResultDto<LocalUserDto>> GetLocalUsersListAsync(LocalUserGetListDto input);
    Task<PagedResultDto<LocalUserLogDto>> GetLocalUserLogListAsync(LocalUserLogGetListDto input);
    Task<ResultDto<PagedResultSelectDto<SelectTwoDto<Guid>>>> GetPerformingPhysicianForAutoCompleteAsync(string term);
    Task<ResultDto<List<SelectTwoDto<Guid>>>> GetPerformingPhysicianSelectTwoListAsync();
    /// <summary>
    /// Returns only ids, not pairs of id and text.
    /// </summary>
    Task<ResultDto<List<Guid>>> GetPerformingPhysicianUserIdListAsync();
    Task<ResultDto<List<SelectTwoDto<Guid>>>> GetResponsibleSalesSelectTwoListAsync();
    Task<ResultDto<List<SelectTwoDto<Guid>>>> GetTechnicianSelectTwoListAsync();
    Task<ResultDto<PagedResultSelectDto<SelectTwoDto<Guid>>>> GetRequestHandlersUsersForAutoCompleteAsync(string term);
    Task<ResultDto<List<SelectTwoDto<Guid>>>> GetLocalUsersSelectTwoListAsync();
    /// <summary>
    /// Returns an unwrapped nullable Guid, so callers must handle null.
    /// </summary>
    Task<Guid?> FindUserIdByExtensionAsync(string extensionNumber);
}
