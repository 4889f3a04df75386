/*
 * Nationality types reuse the shared lookup create and filter shapes without adding fields.
 */
namespace Melteria.Masterdata.Nationality;

public record NationalityDto(Guid Id, string Code, string Name, string SecondaryLanguageName, string Description, bool IsActive);

public class CreateUpdateNationalityDto : CreateUpdateLookupDto;

public class NationalityGetListDto : LookupGetListDto;
