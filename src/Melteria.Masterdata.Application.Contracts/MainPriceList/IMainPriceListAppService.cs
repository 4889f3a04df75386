/*
 * Main price list service: generic CRUD plus a select list, a paged change log, separate activate
 * and deactivate calls, and a stream export that takes the list filter.
 */
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Content;

namespace Melteria.Masterdata.MainPriceList;

public interface IMainPriceListAppService : IMasterdataAppService<MainPriceListDto, MainPriceListGetListDto, CreateUpdateMainPriceListDto>
{
    Task<ResultDto<List<SelectTwoDto<Guid>>>> GetMainPriceListsSelectTwoListAsync();
    Task<ResultDto<PagedResultDto<MainPriceListLogDto>>> GetMainPriceListLogListAsync(MainPriceListLogGetListDto input);
    Task<ResultDto> DeactivateMainPriceListAsync(Guid id);
    Task<ResultDto> ActivateMainPriceListAsync(Guid id);
    Task<IRemoteStreamContent> ExportAsync(MainPriceListGetListDto input);
}
