/*
 * Shared lookup shapes: the write input has five fields, and the list filter repeats them with
 * IsActive nullable so it can be left unset.
 */
using Volo.Abp.Application.Dtos;

namespace Melteria.Masterdata;

public class CreateUpdateLookupDto
{
    public string Code { get; set; }
    public string Name { get; set; }
    public string SecondaryLanguageName { get; set; }
    public string Description { get; set; }
    public bool IsActive { get; set; }
}

public class LookupGetListDto : PagedAndSortedResultRequestDto
{
    public string Code { get; set; }
    public string Name { get; set; }
    public string SecondaryLanguageName { get; set; }
    public string Description { get; set; }
    public bool? IsActive { get; set; }
}
