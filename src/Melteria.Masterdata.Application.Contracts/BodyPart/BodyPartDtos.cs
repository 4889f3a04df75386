using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;

namespace Melteria.Masterdata.BodyPart;

public record BodyPartDto(Guid Id, string Code, string Name, string SecondaryLanguageName, string Description, bool IsActive);

public class CreateUpdateBodyPartDto : CreateUpdateCodeNameDto;

public class BodyPartGetListDto : CodeNameGetListDto;

public interface IBodyPartAppService : IResultLookupAppService<BodyPartDto, BodyPartGetListDto, CreateUpdateBodyPartDto>
{
    Task<ResultDto<List<SelectTwoDto<Guid>>>> GetBodyPartsSelectTwoListAsync();
}

public class ExportBodyPartToExcelDto : ExportToExcelBaseDto;
