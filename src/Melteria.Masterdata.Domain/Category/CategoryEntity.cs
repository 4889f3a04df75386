using Melteria.Masterdata.Args.Category;
using Volo.Abp.Domain.Entities;

namespace Melteria.Masterdata.Category;

public class CategoryEntity : AggregateRoot<Guid>
{
    public string Code { get; private set; }
    public string Name { get; private set; }
    public string SecondaryLanguageName { get; private set; }
    public string Description { get; private set; }
    public bool IsActive { get; private set; }

    private CategoryEntity()
    {
    }

    public static CategoryEntity Create(CreateCategoryArgs args)
    {
        var category = new CategoryEntity { Id = args.Id };
        category.Update(new UpdateCategoryArgs
        {
            Code = args.Code,
            Name = args.Name,
            SecondaryLanguageName = args.SecondaryLanguageName,
            Description = args.Description,
            IsActive = args.IsActive,
        });
        return category;
    }

    public void Update(UpdateCategoryArgs args)
    {
        Code = args.Code;
        Name = args.Name;
        SecondaryLanguageName = args.SecondaryLanguageName;
        Description = args.Description;
        IsActive = args.IsActive;
    }
}
