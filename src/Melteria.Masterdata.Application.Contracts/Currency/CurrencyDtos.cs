/*
 * Currency lookup contract: a read record with Id plus the shared lookup input and filter.
 */
namespace Melteria.Masterdata.Currency;

public record CurrencyDto(Guid Id, string Code, string Name, string SecondaryLanguageName, string Description, bool IsActive);

public class CreateUpdateCurrencyDto : CreateUpdateLookupDto;

public class CurrencyGetListDto : LookupGetListDto;
