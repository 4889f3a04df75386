/*
 * A title aggregate with only a name, set through Create and changed through SetName.
 */
using Volo.Abp.Domain.Entities;

namespace Melteria.Masterdata.Title;

public class TitleEntity : AggregateRoot<Guid>
{
    public string Name { get; private set; }

    private TitleEntity()
    {
    }

    public static TitleEntity Create(Guid id, string name) => new() { Id = id, Name = name };

    public void SetName(string name) => Name = name;
}
