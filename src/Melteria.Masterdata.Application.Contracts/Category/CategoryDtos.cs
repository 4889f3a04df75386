using Volo.Abp.Application.Dtos;

namespace Melteria.Masterdata.Category;

public record CategoryDto(Guid Id, string Code, string Name, string SecondaryLanguageName, string Description, bool IsActive);

public class CreateUpdateCategoryDto
{
    public string Code { get; set; }
    public string Name { get; set; }
    public string SecondaryLanguageName { get; set; }
    public string Description { get; set; }
    public bool IsActive { get; set; }
}

public class CategoryGetListDto : PagedAndSortedResultRequestDto
{
    public string Code { get; set; }
    public string Name { get; set; }
    public string SecondaryLanguageName { get; set; }
    public string Description { get; set; }
    public bool? IsActive { get; set; }
}
