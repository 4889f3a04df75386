/*
 * Titles hold only a name, and the name also serves as the list filter.
 */
using Volo.Abp.Application.Dtos;

namespace Melteria.Masterdata.Title;

public record TitleDto(Guid Id, string Name);

public class CreateUpdateTitleDto
{
    public string Name { get; set; }
}

public class TitleGetListDto : PagedAndSortedResultRequestDto
{
    public string Name { get; set; }
}
