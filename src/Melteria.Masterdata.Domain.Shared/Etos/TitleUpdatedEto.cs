/*
 * Message carrying a tenant name and a title name as plain strings, with no ids.
 */
namespace Melteria.Masterdata.Title;

public class TitleUpdatedEto
{
    public string TenantName { get; set; }
    public string TitleName { get; set; }
}
