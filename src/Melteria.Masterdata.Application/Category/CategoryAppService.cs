/*
 * Exposes category CRUD, a filtered paged list and an id/name list for select controls. Each
 * method delegates to the category manager and wraps the outcome as a ResultDto. Inputs become
 * manager arguments through the mapper extensions, and entities come back as CategoryDto. Where a
 * manager result's Value is read directly, a failed result throws instead of being returned as an
 * error DTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentResults;
using Melteria.Masterdata.Args.Category;
using Melteria.Masterdata.Extensions;
using Melteria.Masterdata.Localization;
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Volo.Abp.Application.Dtos;

namespace Melteria.Masterdata.Category;

public class CategoryAppService : MasterdataAppService<CategoryGetListDto, CategoryDto>, ICategoryAppService
{
    /// <summary>
    /// Resolved through the lazy service provider when accessed, so the constructor only needs the
    /// localizer.
    /// </summary>
    private CategoryManager _categoryManager => LazyServiceProvider.LazyGetRequiredService<CategoryManager>();
    public CategoryAppService(IStringLocalizer<MasterdataResource> localizer) : base(localizer)
    {
    }

    public async Task<ResultDto<CategoryDto>> GetAsync(Guid id)
    {
        // Reading Value on a failed FluentResults result throws, so a failed lookup surfaces as an
        // exception rather than a failed ResultDto.
        var category = (await _categoryManager.GetAsync(id)).Value;
        return Result.Ok(category.ToCategoryDto()).ToResultDto();
    }

    public override async Task<ResultDto<PagedResultDto<CategoryDto>>> GetListAsync(CategoryGetListDto input)
    {
        var filteredQuery = (await _categoryManager.CreateFilteredQuery(input.ToCategoryCreateFilteredQueryArgs())).Value;

        // Counted before sorting and paging so TotalCount covers every filtered match: with 45
        // matches, TotalCount stays 45 whichever page is returned.
        var totalCount = await AsyncExecuter.CountAsync(filteredQuery);

        // Sorting is applied before paging so each page is cut from a consistent order.
        filteredQuery = filteredQuery.ApplySorting(input.Sorting);
        filteredQuery = filteredQuery.ApplyPaging(input.SkipCount, input.MaxResultCount);


        var categories = await AsyncExecuter.ToListAsync(filteredQuery);

        var pagedResult = new PagedResultDto<CategoryDto>
        {
            Items = categories.Select(x => x.ToCategoryDto()).ToList(),

            TotalCount = totalCount
        };

        return Result.Ok(pagedResult).ToResultDto();
    }


    public async Task<ResultDto<List<SelectTwoDto<Guid>>>> GetCategoriesSelectTwoListAsync()
    {
        // There is no filter or paging here, so every row the queryable yields is projected to its
        // Id and Name.
        var queryable = (await _categoryManager.GetQueryableAsync()).Value;

        var pagedResult = await queryable.Select(c => new SelectTwoDto<Guid>(c.Id)
        {
            Text = c.Name
        }).ToListAsync();

        return Result.Ok(pagedResult).ToResultDto();


    }

    public async Task<ResultDto<CategoryDto>> CreateAsync(CreateUpdateCategoryDto input)
    {
        // The Id comes from the ABP GUID generator, not from the database.
        var category = CategoryEntity.Create(new()
        {
            Id = GuidGenerator.Create(),
            Code = input.Code,
            Name = input.Name,
            SecondaryLanguageName = input.SecondaryLanguageName,
            Description = input.Description,
            IsActive = input.IsActive,
        });

        var createCategoryResult = await _categoryManager.CreateAsync(category);

        if (createCategoryResult.IsFailed)
        {
            // The manager's errors pass through unchanged.
            return Result.Fail<CategoryDto>(createCategoryResult.Errors).ToResultDto();
        }
        return Result.Ok(createCategoryResult.ValueOrDefault.ToCategoryDto()).ToResultDto();
    }

    public async Task<ResultDto<CategoryDto>> UpdateAsync(Guid id, CreateUpdateCategoryDto input)
    {
        var category = (await _categoryManager.GetAsync(id)).Value;

        // The entity is loaded first and then updated with args built from the input, and the id
        // is not part of those args.
        var updateCategoryResult = await _categoryManager.UpdateAsync(category, input.ToUpdateCategoryArgs());

        if (updateCategoryResult.IsFailed)
        {
            return Result.Fail<CategoryDto>(updateCategoryResult.Errors).ToResultDto();
        }
        return Result.Ok(updateCategoryResult.ValueOrDefault.ToCategoryDto()).ToResultDto();

    }

    public async Task<ResultDto> DeleteAsync(Guid id)
    {
        await _categoryManager.DeleteAsync(id);
        return Result.Ok().ToResultDto();
    }
}
