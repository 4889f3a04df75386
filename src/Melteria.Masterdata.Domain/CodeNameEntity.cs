using Melteria.Masterdata.Args;
using Volo.Abp.Domain.Entities;

namespace Melteria.Masterdata;

public abstract class CodeNameEntity : AggregateRoot<Guid>, IUpdatable<CodeNameArgs>
{
    public string Code { get; private set; }
    public string Name { get; private set; }
    public string SecondaryLanguageName { get; private set; }
    public string Description { get; private set; }
    public bool IsActive { get; private set; }

    protected CodeNameEntity()
    {
    }

    protected CodeNameEntity(Guid id, CodeNameArgs args) : base(id)
    {
        Update(args);
    }

    public void Update(CodeNameArgs args)
    {
        Code = args.Code;
        Name = args.Name;
        SecondaryLanguageName = args.SecondaryLanguageName;
        Description = args.Description;
        IsActive = args.IsActive;
    }
}
