/*
 * Runs read-only lookups over local user records for paged lists, autocomplete boxes and select
 * lists. Each method starts from the repository's no-tracking queryable, narrows it by role names
 * and the IsActive flag, then projects to DTOs or Guid lists, mostly wrapped in result DTOs. The
 * two paged methods follow the same order: filter, sort (newest first by default), count, page,
 * then map each row through LocalUserMapper. The only state is the injected repository.
 */
using System.Collections.Immutable;
using FluentResults;
using Melteria.Masterdata.BodyPart;
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Melteria.Masterdata.LocalUser;


public class LocalUserLookupAppService :
    ApplicationService,
    ILocalUserLookupAppService
{
    /// <summary>
    /// Every method gets its query from this repository through GetQueryableWithNoTrackingAsync.
    /// </summary>
    private readonly ILocalUserRepository Repository;

    public LocalUserLookupAppService(ILocalUserRepository repository)
    {
        Repository = repository;
    }

    public async Task<PagedResultDto<LocalUserDto>> GetLocalUsersListAsync(LocalUserGetListDto input)
    {
        // This empty page with a count of 0 is returned only if the list query yields null.
        var returnVal = new PagedResultDto<LocalUserDto>(0, Array.Empty<LocalUserDto>());

        var dbQuery = await Repository.GetQueryableWithNoTrackingAsync();

        // The search text is lowercased and trimmed once. It becomes null when SearchInput is
        // null, and a blank value switches the text filter off.
        var search = input.SearchInput?.ToLower().Trim();

        // The filters combine with AND, while the search term may match any of the five fields.
        // IsActive != false keeps every row whose flag is not false. The Ids filter applies only
        // to a non-empty list, so an empty list adds no restriction rather than returning nothing.
        // OnlyMedicalStaff drops users holding any of four roles.
        dbQuery = dbQuery
                    .WhereIf(!string.IsNullOrWhiteSpace(search), x => x.UserName.ToLower().Trim().Contains(search)
                                                                     || x.Email.ToLower().Trim().Contains(search)
                                                                     || x.PhoneNumber.ToLower().Trim().Contains(search)
                                                                     || x.Name.ToLower().Contains(search)
                                                                     || x.Surname.ToLower().Contains(search))
                    .WhereIf(input.ExcludePatients, x => !x.Roles.Contains("Patient"))
                    .WhereIf(input.OnlyActive, x => x.IsActive != false)
                    .WhereIf(input.Ids != null && input.Ids.Any(), x => input.Ids.Contains(x.Id))
                    .WhereIf(input.OnlyMedicalStaff, x => 
                     !x.Roles.Contains("Patient") &&
                     !x.Roles.Contains("ReferringPhysician") &&
                     !x.Roles.Contains("Reception") &&
                     !x.Roles.Contains("SystemAdmin"));



        // With no caller sorting, rows are ordered by CreationTime descending, so the newest users
        // come first.
        if (string.IsNullOrWhiteSpace(input.Sorting))
        {
            dbQuery = dbQuery.OrderByIf(string.IsNullOrWhiteSpace(input.Sorting), $"{nameof(LocalUserEntity.CreationTime)} DESC");
        }

        // A non-blank Sorting string is applied as given. The default order set above is kept only
        // when Sorting is blank.
        dbQuery = dbQuery.OrderByIf(!string.IsNullOrWhiteSpace(input.Sorting), input.Sorting!);

        // The count is taken before paging so it covers all filtered rows. For example, 45 matches
        // with SkipCount 40 and MaxResultCount 10 give 5 items and TotalCount 45.
        long TotalCount = await AsyncExecuter.LongCountAsync(dbQuery);

        dbQuery = dbQuery.PageBy(input.SkipCount, input.MaxResultCount);

        var items = await AsyncExecuter.ToListAsync(dbQuery);

        if (items is not null)
        {
            returnVal = new PagedResultDto<LocalUserDto>(TotalCount, items.Select(x =>
            {
                return LocalUserMapper.ToLocalUserDto(x);
            }).ToImmutableList());
        }

        return returnVal;
    }


    public async Task<PagedResultDto<LocalUserLogDto>> GetLocalUserLogListAsync(LocalUserLogGetListDto input)
    {
        var returnVal = new PagedResultDto<LocalUserLogDto>(0, Array.Empty<LocalUserLogDto>());

        // This flattens the log entries of the single user whose Id matches. An unknown id yields
        // an empty page with TotalCount 0.
        var dbQuery = (await Repository.GetQueryableWithNoTrackingAsync())
            .Where(x => x.Id == input.LocalUserId)
            .SelectMany(x => x.Logs);

        // The default log order is newest first by CreationTime, and a caller's Sorting string
        // replaces it.
        if (string.IsNullOrWhiteSpace(input.Sorting))
        {
            dbQuery = dbQuery.OrderByIf(string.IsNullOrWhiteSpace(input.Sorting), $"{nameof(LocalUserLog.CreationTime)} DESC");
        }

        dbQuery = dbQuery.OrderByIf(!string.IsNullOrWhiteSpace(input.Sorting), input.Sorting!);

        // The logs are counted before PageBy for the same reason as in the user list.
        long TotalCount = await AsyncExecuter.LongCountAsync(dbQuery);

        dbQuery = dbQuery.PageBy(input.SkipCount, input.MaxResultCount);

        var items = await AsyncExecuter.ToListAsync(dbQuery);

        if (items is not null)
        {
            returnVal = new PagedResultDto<LocalUserLogDto>(TotalCount, items.Select(x =>
            {
                return LocalUserMapper.ToLocalUserLogDto(x);
            }).ToImmutableList());
        }

        return returnVal;
    }

    public async Task<ResultDto<PagedResultSelectDto<SelectTwoDto<Guid>>>> GetPerformingPhysicianForAutoCompleteAsync(string term)
    {
        var DbQuery = await Repository.GetQueryableWithNoTrackingAsync();

        // The term is matched against Name only, not Surname, although the display text joins
        // both.
        DbQuery = DbQuery.Where(x => x.Roles.Contains("PerformingPhysician"))
                         .Where(x => x.IsActive != false);

        var data = DbQuery
              .Where(x => x.Name.Trim().ToLower().Contains(term.Trim().ToLower()))
              .Select(x => new SelectTwoDto<Guid>(x.Id)
              {
                  Text = x.Name + " " + x.Surname
              }).ToList();


        // There is no paging here, so TotalCount is simply the number of matches returned.
        var returnVal = new PagedResultSelectDto<SelectTwoDto<Guid>>()
        {
            Results = data,
            TotalCount = data.Count
        };

        return Result.Ok(returnVal).ToResultDto();
    }

    public async Task<ResultDto<List<SelectTwoDto<Guid>>>> GetPerformingPhysicianSelectTwoListAsync()
    {
        var data = await (await Repository.GetQueryableWithNoTrackingAsync())
            .Where(x => x.Roles.Contains("PerformingPhysician"))
            .Where(x => x.IsActive != false)
                .Select(x => new SelectTwoDto<Guid>(x.Id)
                {
                    Text = x.Name + " " + x.Surname
                }).ToListAsync();

        return Result.Ok(data).ToResultDto();
    }
    /// <summary>
    /// Gets a list of Performing Physician User IDs
    /// </summary>
    /// <returns></returns>
    public async Task<ResultDto<List<Guid>>> GetPerformingPhysicianUserIdListAsync()
    {
        // Unlike the physician select lists, this query has no IsActive filter, so inactive
        // performing physicians are included.
        return Result.Ok(await (await Repository.GetQueryableWithNoTrackingAsync())
            .Where(x => x.Roles.Contains("PerformingPhysician"))
             .Select(x => x.Id)
             .ToListAsync()).ToResultDto();
    }

    public async Task<ResultDto<List<SelectTwoDto<Guid>>>> GetResponsibleSalesSelectTwoListAsync()
    {
        // Only active users with the ResponsibleSales role are returned, with display text formed
        // as "Name Surname".
        var data = await (await Repository.GetQueryableWithNoTrackingAsync())
            .Where(x => x.Roles.Contains("ResponsibleSales"))
            .Where(x => x.IsActive != false)
                .Select(x => new SelectTwoDto<Guid>(x.Id)
                {
                    Text = x.Name + " " + x.Surname
                }).ToListAsync();

        return Result.Ok(data).ToResultDto();
    }

    public async Task<ResultDto<List<SelectTwoDto<Guid>>>> GetTechnicianSelectTwoListAsync()
    {
        // Only active users with the Technician role are returned, with the same "Name Surname"
        // display text.
        var data = await (await Repository.GetQueryableWithNoTrackingAsync())
            .Where(x => x.Roles.Contains("Technician"))
            .Where(x => x.IsActive != false)
                .Select(x => new SelectTwoDto<Guid>(x.Id)
                {
                    Text = x.Name + " " + x.Surname
                }).ToListAsync();

        return Result.Ok(data).ToResultDto();
    }

    public async Task<ResultDto<PagedResultSelectDto<SelectTwoDto<Guid>>>> GetRequestHandlersUsersForAutoCompleteAsync(string term)
    {
        var DbQuery = await Repository.GetQueryableWithNoTrackingAsync();
        // Request handlers are any active users who are neither ReferringPhysician nor Patient.
        DbQuery = DbQuery.Where(x => !x.Roles.Contains("ReferringPhysician") && !x.Roles.Contains("Patient"))
                         .Where(x => x.IsActive != false);

        var data = DbQuery
              .Where(x => x.Name.Trim().ToLower().Contains(term.Trim().ToLower()))
              .Select(x => new SelectTwoDto<Guid>(x.Id)
              {
                  Text = x.Name + " " + x.Surname
              }).ToList();


        var returnVal = new PagedResultSelectDto<SelectTwoDto<Guid>>()
        {
            Results = data,
            TotalCount = data.Count
        };

        return Result.Ok(returnVal).ToResultDto();
    }

    public async Task<ResultDto<List<SelectTwoDto<Guid>>>> GetLocalUsersSelectTwoListAsync()
    {
        // Every active user is returned whatever their role.
        var data = await (await Repository.GetQueryableWithNoTrackingAsync())
            .Where(x => x.IsActive != false)
                .Select(x => new SelectTwoDto<Guid>(x.Id)
                {
                    Text = x.Name + " " + x.Surname
                }).ToListAsync();

        return Result.Ok(data).ToResultDto();
    }

    /// <summary>
    /// Finds a user by their Extension Number (Phone number).
    /// </summary>
    public async Task<Guid?> FindUserIdByExtensionAsync(string extensionNumber)
    {
        // A blank or null extension returns null without touching the database.
        if (string.IsNullOrWhiteSpace(extensionNumber)) return null;

        var dbQuery = await Repository.GetQueryableWithNoTrackingAsync();

        // The trimmed input must equal the stored ExtensionNumber exactly. If several users share
        // it, the first row returned is used, and no match gives null.
        var user = await AsyncExecuter.FirstOrDefaultAsync(dbQuery
            .Where(u => u.ExtensionNumber == extensionNumber.Trim()));

        return user?.Id;
    }
}
