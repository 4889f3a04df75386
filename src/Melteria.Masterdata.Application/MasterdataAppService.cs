/*
 * Gives masterdata services a shared Excel export built on each subclass's paged list query.
 * ExportAsync raises the static page-size ceiling, fetches all rows through GetListAsync, sets the
 * ceiling back to 1000, writes the rows to a temporary .xlsx file and streams it back.
 */
using Melteria.Masterdata.Localization;
using Melteria.Shared.Common;
using Microsoft.Extensions.Localization;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Content;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Uow;

namespace Melteria.Masterdata;

public abstract class MasterdataAppService<T, TDto> : ApplicationService
    where T : PagedAndSortedResultRequestDto
    where TDto : class

{
    protected IStringLocalizer<MasterdataResource> Localizer;
    public abstract Task<ResultDto<PagedResultDto<TDto>>> GetListAsync(T input);

    /// <summary>
    /// Columns the Excel writer leaves out; subclasses may override, and the default drops Id.
    /// </summary>
    protected virtual string[] ExcludedColumns { get; } = ["Id"];

    protected MasterdataAppService(IStringLocalizer<MasterdataResource> localizer)
    {
        Localizer = localizer;
    }

    public virtual async Task<IRemoteStreamContent> ExportAsync(T input)
    {
        LimitedResultRequestDto.MaxMaxResultCount = int.MaxValue;
        input.MaxResultCount = int.MaxValue;

        ResultDto<PagedResultDto<TDto>> items;
        try
        {
            items = await GetListAsync(input);
        }
        finally
        {
            // The finally block sets 1000 even when the query throws.
            LimitedResultRequestDto.MaxMaxResultCount = 1000; // revert back 
        }

        var filePath = Path.GetTempPath() + Guid.NewGuid() + ".xlsx";

        items.Value.Items.ExportListToExcel(Localizer, filePath, ExcludedColumns);

        // DeleteOnClose removes the temporary file once the caller disposes the returned stream.
        var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None, 4096, FileOptions.DeleteOnClose);

        return new RemoteStreamContent(stream, "data.xlsx");
    }
}
