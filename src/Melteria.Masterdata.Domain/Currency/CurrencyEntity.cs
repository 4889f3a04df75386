/*
 * Currency is a plain lookup entity; Create hands a fresh instance to the shared lookup factory.
 */
using Melteria.Masterdata.Args.Currency;

namespace Melteria.Masterdata.Currency;

public class CurrencyEntity : LookupEntity
{
    private CurrencyEntity()
    {
    }

    public static CurrencyEntity Create(CreateCurrencyArgs args) => Create(new CurrencyEntity(), args);
}
