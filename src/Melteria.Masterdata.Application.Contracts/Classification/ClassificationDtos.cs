/*
 * Classification lookup contract: the read record mirrors the shared lookup fields plus Id, and
 * the service adds a select list.
 */
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;

namespace Melteria.Masterdata.Classification;

public record ClassificationDto(Guid Id, string Code, string Name, string SecondaryLanguageName, string Description, bool IsActive);

public class CreateUpdateClassificationDto : CreateUpdateLookupDto;

public class ClassificationGetListDto : LookupGetListDto;

public interface IClassificationAppService : IMasterdataAppService<ClassificationDto, ClassificationGetListDto, CreateUpdateClassificationDto>
{
    Task<ResultDto<List<SelectTwoDto<Guid>>>> GetClassificationsSelectTwoListAsync();
}

/// <summary>
/// Export row shape: an Id and Name pair from the shared export base.
/// </summary>
public class ExportClassificationToExcelDto : ExportToExcelBaseDto;
