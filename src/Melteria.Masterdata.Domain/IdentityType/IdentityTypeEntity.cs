/*
 * Identity type is a plain lookup entity; Create passes a fresh instance to the shared lookup
 * factory.
 */
using Melteria.Masterdata.Args.IdentityType;

namespace Melteria.Masterdata.IdentityType;

public class IdentityTypeEntity : LookupEntity
{
    private IdentityTypeEntity()
    {
    }

    public static IdentityTypeEntity Create(CreateIdentityTypeArgs args) => Create(new IdentityTypeEntity(), args);
}
