/*
 * Application service for classifications offering single lookup, a filtered paged list, a
 * select-list projection, and create, update and delete, each delegated to ClassificationManager
 * and wrapped as a FluentResults result converted with ToResultDto. Reads and updates unwrap the
 * manager's result with Value, while create and update pass the manager's errors back through
 * Fail. The paged list takes the manager's filtered query and adds counting, sorting and paging on
 * top of it.
 */
using Melteria.Masterdata.Args.Classification;
using Melteria.Masterdata.Extensions;
using Melteria.Masterdata.Localization;
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Volo.Abp.Application.Dtos;

namespace Melteria.Masterdata.Classification;

public class ClassificationAppService(IStringLocalizer<MasterdataResource> localizer)
    : MasterdataAppService<ClassificationGetListDto, ClassificationDto>(localizer), IClassificationAppService
{
    /// <summary>
    /// Resolved on demand through LazyServiceProvider instead of the primary constructor, which
    /// takes only the localizer passed to the base class.
    /// </summary>
    private ClassificationManager _classificationManager => LazyServiceProvider.LazyGetRequiredService<ClassificationManager>();
    public async Task<ResultDto<ClassificationDto>> GetAsync(Guid id)
    {
        var classification = await _classificationManager.GetAsync(id);
        return FluentResults.Result.Ok(classification.Value.ToClassificationDto()).ToResultDto();
    }

    public override async Task<ResultDto<PagedResultDto<ClassificationDto>>> GetListAsync(
        ClassificationGetListDto input)
    {
        var query = await _classificationManager.CreateFilteredQuery(input.ToClassificationCreateFilteredQueryArgs());
        var filteredQuery = query.Value;
        // Counted before sorting and paging so TotalCount covers every filtered row: with 53
        // matches, SkipCount 20 and MaxResultCount 10, TotalCount is 53 while Items holds at most
        // 10.
        var totalCount = await AsyncExecuter.CountAsync(filteredQuery);
        filteredQuery = filteredQuery.ApplySorting(input.Sorting);
        filteredQuery = filteredQuery.ApplyPaging(input.SkipCount, input.MaxResultCount);
        var items = await AsyncExecuter.ToListAsync(filteredQuery);
        var result = new PagedResultDto<ClassificationDto>
        {
            Items = items.Select(x => x.ToClassificationDto()).ToList(),
            TotalCount = totalCount
        };

        return FluentResults.Result.Ok(result).ToResultDto();
    }

    public async Task<ResultDto<List<SelectTwoDto<Guid>>>> GetClassificationsSelectTwoListAsync()
    {
        var queryResult = await _classificationManager.GetQueryableAsync();
        // The projection runs inside the query, so only Id and Name are read, and the list is
        // neither filtered nor paged.
        var resultList = await queryResult.Value.Select(c => new SelectTwoDto<Guid>(c.Id) { Text = c.Name })
            .ToListAsync();
        return FluentResults.Result.Ok(resultList).ToResultDto();
    }

    
    public async Task<ResultDto<ClassificationDto>> CreateAsync(CreateUpdateClassificationDto input)
    {
        var createArgs = new CreateClassificationArgs
        {
            Id = GuidGenerator.Create(),
            Code = input.Code,
            Name = input.Name,
            SecondaryLanguageName = input.SecondaryLanguageName,
            Description = input.Description,
            IsActive = input.IsActive
        };
        var entity = ClassificationEntity.Create(createArgs);

        var result = await _classificationManager.CreateAsync(entity);
        // Manager errors are passed on unchanged, so the caller gets a failed result instead of a
        // DTO.
        if (result.IsFailed)
        {
            return FluentResults.Result.Fail<ClassificationDto>(result.Errors).ToResultDto();
        }

        return FluentResults.Result.Ok(result.ValueOrDefault.ToClassificationDto()).ToResultDto();
    }

    public async Task<ResultDto<ClassificationDto>> UpdateAsync(Guid id, CreateUpdateClassificationDto input)
    {
        var entity = (await _classificationManager.GetAsync(id)).Value;

        var result = await _classificationManager.UpdateAsync(entity, input.ToUpdateClassificationArgs());

        if (result.IsFailed)
        {
            return FluentResults.Result.Fail<ClassificationDto>(result.Errors).ToResultDto();
        }

        return FluentResults.Result.Ok(result.ValueOrDefault.ToClassificationDto()).ToResultDto();
    }

    public async Task<ResultDto> DeleteAsync(Guid id)
    {
        await _classificationManager.DeleteAsync(id);
        return FluentResults.Result.Ok().ToResultDto();
    }
}
