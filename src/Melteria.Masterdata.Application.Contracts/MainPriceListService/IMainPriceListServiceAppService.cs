/*
 * Main price list service contract: per-row CRUD, bulk create, percentage raise and discount by
 * id, and stream export and upload through IRemoteStreamContent.
 */
using Melteria.Shared.Common;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Content;

namespace Melteria.Masterdata.MainPriceListService;

public interface IMainPriceListServiceAppService : IApplicationService
{
    Task<ResultDto<MainPriceListServiceDto>> GetAsync(Guid id);
    Task<ResultDto<PagedResultDto<MainPriceListServiceDto>>> GetListAsync(MainPriceListServiceGetListDto input);
    /// <summary>
    /// Returns bare Guids, not SelectTwoDto items.
    /// </summary>
    Task<ResultDto<List<Guid>>> GetMainPriceListServiceSelectTwoListAsync(Guid mainPriceListId);
    Task<ResultDto> CreateAsync(CreateUpdateMainPriceListServiceDto input);
    Task<ResultDto> CreateManyAsync(List<CreateUpdateMainPriceListServiceDto> inputs);
    /// <summary>
    /// Takes the new price, deposit and reference price as separate decimals instead of a DTO.
    /// </summary>
    Task<ResultDto> UpdateAsync(Guid id, decimal newPrice, decimal newDeposit, decimal newReferencePrice);
    /// <summary>
    /// Both bulk adjusters take one id and a percentage.
    /// </summary>
    Task<ResultDto> RaiseMainPriceListServicesPriceAsync(Guid id, decimal raisePercentage);
    Task<ResultDto> DiscountMainPriceListServicesPriceAsync(Guid id, decimal discountPercentage);
    Task<ResultDto> DeleteAsync(Guid id);
    Task<IRemoteStreamContent> ExportAsync(MainPriceListServiceGetListDto input);
    Task<ResultDto> UploadAsync(IRemoteStreamContent excelSheet);
}
