/*
 * Shared base for simple code-and-name lookup aggregates. A subclass passes a fresh instance to
 * Create, which assigns the Id and then runs Update, so creating and editing set the fields
 * through one path.
 */
using Melteria.Masterdata.Args.Shared;
using Volo.Abp.Domain.Entities;

namespace Melteria.Masterdata;

public abstract class LookupEntity : AggregateRoot<Guid>, IUpdatable<UpdateLookupArgs>
{
    public string Code { get; private set; }
    public string Name { get; private set; }
    public string SecondaryLanguageName { get; private set; }
    public string Description { get; private set; }
    public bool IsActive { get; private set; }

    /// <summary>
    /// Taking the instance as an argument lets each subclass keep its own constructor while reusing
    /// this setup.
    /// </summary>
    protected static TEntity Create<TEntity>(TEntity entity, CreateLookupArgs args) where TEntity : LookupEntity
    {
        entity.Id = args.Id;
        entity.Update(args);
        return entity;
    }

    public void Update(UpdateLookupArgs args)
    {
        Code = args.Code;
        Name = args.Name;
        SecondaryLanguageName = args.SecondaryLanguageName;
        Description = args.Description;
        IsActive = args.IsActive;
    }
}
