/*
 * Body-part lookup contract: the read record mirrors the shared lookup fields plus Id, and the
 * service adds a select-list query on top of the generic CRUD.
 */
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;

namespace Melteria.Masterdata.BodyPart;

public record BodyPartDto(Guid Id, string Code, string Name, string SecondaryLanguageName, string Description, bool IsActive);

public class CreateUpdateBodyPartDto : CreateUpdateLookupDto;

public class BodyPartGetListDto : LookupGetListDto;

public interface IBodyPartAppService : IMasterdataAppService<BodyPartDto, BodyPartGetListDto, CreateUpdateBodyPartDto>
{
    Task<ResultDto<List<SelectTwoDto<Guid>>>> GetBodyPartsSelectTwoListAsync();
}

public class ExportBodyPartToExcelDto : ExportToExcelBaseDto;
