/*
 * Create and update input for a provider document entry, including a Required flag.
 */
namespace Melteria.Masterdata;

public class CreateUpdateDocumentDto
{
    public Guid ProviderId { get; set; }
    public string Text { get; set; }
    public string Description { get; set; }
    public bool Required { get; set; }
    public string Document { get; set; }
}
