/*
 * Nationality is a plain lookup whose factory hands a new instance and the args to the shared
 * Create.
 */
using Melteria.Masterdata.Args.Nationality;

namespace Melteria.Masterdata.Nationality;

public class NationalityEntity : LookupEntity
{
    private NationalityEntity()
    {
    }

    public static NationalityEntity Create(CreateNationalityArgs args) => Create(new NationalityEntity(), args);
}
