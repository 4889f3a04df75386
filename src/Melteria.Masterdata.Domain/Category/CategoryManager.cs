using FluentResults;
using Melteria.Masterdata.Args.Category;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;

namespace Melteria.Masterdata.Category;

public class CategoryManager(IRepository<CategoryEntity, Guid> repository) : DomainService
{
    public async Task<Result<CategoryEntity>> GetAsync(Guid id) => Result.Ok(await repository.GetAsync(id));

    public async Task<Result<IQueryable<CategoryEntity>>> GetQueryableAsync() => Result.Ok(await repository.GetQueryableAsync());

    public async Task<Result<IQueryable<CategoryEntity>>> CreateFilteredQuery(CategoryCreateFilteredQueryArgs args)
    {
        var query = (await repository.GetQueryableAsync())
            .WhereIf(!string.IsNullOrWhiteSpace(args.Code), c => c.Code.Contains(args.Code))
            .WhereIf(!string.IsNullOrWhiteSpace(args.Name), c => c.Name.Contains(args.Name))
            .WhereIf(!string.IsNullOrWhiteSpace(args.SecondaryLanguageName), c => c.SecondaryLanguageName.Contains(args.SecondaryLanguageName))
            .WhereIf(!string.IsNullOrWhiteSpace(args.Description), c => c.Description.Contains(args.Description))
            .WhereIf(args.IsActive.HasValue, c => c.IsActive == args.IsActive);
        return Result.Ok(query);
    }

    public async Task<Result<CategoryEntity>> CreateAsync(CategoryEntity category) => Result.Ok(await repository.InsertAsync(category));

    public async Task<Result<CategoryEntity>> UpdateAsync(CategoryEntity category, UpdateCategoryArgs args)
    {
        category.Update(args);
        return Result.Ok(await repository.UpdateAsync(category));
    }

    public async Task<Result> DeleteAsync(Guid id)
    {
        await repository.DeleteAsync(id);
        return Result.Ok();
    }
}
