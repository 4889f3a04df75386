/*
 * Serves title records by delegating storage to TitleManager and wrapping most answers in a
 * ResultDto built from a FluentResults result. GetListAsync counts the filtered query before
 * sorting and paging it, and the base class's export reuses it to fetch every row. Create and
 * update return manager failures as failed ResultDtos, while Get, Update's lookup, the select list
 * and the default lookup read Value directly.
 */
using FluentResults;
using Melteria.Masterdata.Extensions;
using Melteria.Masterdata.Localization;
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;
using Microsoft.Extensions.Localization;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Application.Dtos;

namespace Melteria.Masterdata.Title;

public class TitleAppService : MasterdataAppService<TitleGetListDto, TitleDto>, ITitleAppService
{
   /// <summary>
   /// Resolved lazily on first access.
   /// </summary>
   private TitleManager _titleManager => LazyServiceProvider.LazyGetRequiredService<TitleManager>();

   public TitleAppService(IStringLocalizer<MasterdataResource> localizer) : base(localizer)
   {
   }

   public async Task<ResultDto<TitleDto>> GetAsync(Guid id)
   {
       var titleResult = await _titleManager.GetAsync(id);
       // Value on a failed result throws instead of producing a failed ResultDto.
       var title = TitleMapper.ToTitleDto(titleResult.Value);
       return Result.Ok(title).ToResultDto();
   }

   public override async Task<ResultDto<PagedResultDto<TitleDto>>> GetListAsync(TitleGetListDto input)
   {
       var queryResult = await _titleManager.CreateFilteredQuery(input.Name);
       var filteredQuery = queryResult.Value;

       // Counted before paging, so TotalCount covers all matches: with 250 matches, SkipCount 20
       // and MaxResultCount 10, Items holds 10 titles and TotalCount is 250.
       var totalCount = await AsyncExecuter.CountAsync(filteredQuery);

       filteredQuery = filteredQuery.ApplySorting(input.Sorting);
       filteredQuery = filteredQuery.ApplyPaging(input.SkipCount, input.MaxResultCount);

       var titles = await AsyncExecuter.ToListAsync(filteredQuery);

       var titlesDtos = new PagedResultDto<TitleDto>
       {
           Items = titles.Select(x => x.ToTitleDto()).ToList(),
           TotalCount = totalCount
       };

       return Result.Ok(titlesDtos).ToResultDto();
   }

   public async Task<ResultDto<List<SelectTwoDto<Guid>>>> GetTitlesSelectTwoListAsync()
   {
       var titlesResult = await _titleManager.GetQueryableAsync();
       var titles = titlesResult.Value;

       // The projection runs inside the query, so only Id and Name are read for the select list.
       var result = await titles
           .Select(c => new SelectTwoDto<Guid>(c.Id) { Text = c.Name })
           .ToListAsync();

       return Result.Ok(result).ToResultDto();
   }

   public async Task<ResultDto<TitleDto>> CreateAsync(CreateUpdateTitleDto input)
   {
       // The id comes from the ABP GUID generator before the manager checks the new entity.
       var title = TitleEntity.Create(GuidGenerator.Create(), input.Name);
       var result = await _titleManager.CreateAsync(title);

       if (result.IsFailed)
       {
           return Result.Fail<TitleDto>(result.Errors).ToResultDto();
       }

       // ValueOrDefault is reached only after the IsFailed check.
       return Result.Ok(result.ValueOrDefault.ToTitleDto()).ToResultDto();
   }

   public async Task<ResultDto<TitleDto>> UpdateAsync(Guid id, CreateUpdateTitleDto input)
   {
       var title = (await _titleManager.GetAsync(id)).Value;

       var result = await _titleManager.UpdateAsync(title, input.Name);

       if (result.IsFailed)
       {
           return Result.Fail<TitleDto>(result.Errors).ToResultDto();
       }

       return Result.Ok(result.ValueOrDefault.ToTitleDto()).ToResultDto();
   }

   public async Task<ResultDto> DeleteAsync(Guid id)
   {
       await _titleManager.DeleteAsync(id);

       return Result.Ok().ToResultDto();
   }

   public async Task<Guid> GetDefaultTitleAsync()
   {
       var queryableResult = await _titleManager.GetQueryableAsync();

       // Takes the first Id in whatever order the query yields, or the default Guid when no titles
       // exist.
       return queryableResult.Value.Select(c => c.Id).FirstOrDefault();
   }
}
