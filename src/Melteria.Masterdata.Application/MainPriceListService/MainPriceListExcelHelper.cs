/*
 * Builds an Excel workbook for the main price list and writes it to a file. One sheet holds the
 * price list rows. A protected "Services" sheet lists every service name with its id. In each
 * price list row, a hidden column uses VLOOKUP to find the id for the service name typed in column
 * B. The method first writes the data rows, then the service rows. It then adds formula-only rows
 * below the data so that rows added later also resolve their ids.
 */
using Melteria.Masterdata.Service;
using Microsoft.Extensions.Localization;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Melteria.Masterdata.MainPriceListService;

public static class MainPriceListExcelHelper
{
    public static void ExportMainPriceListServicesToExcel(
        this IReadOnlyList<MainPriceListServiceDto> mainPriceListData,
        List<ExportServiceToExcelDto> services,
        string filePath,
        IStringLocalizer localizer)
    {
        using var workbook = new XSSFWorkbook();
        var mainPriceListSheet = workbook.CreateSheet(localizer["MainPriceListSheet"]);
        var serviceSheet = workbook.CreateSheet("Services");
        serviceSheet.ProtectSheet("SHEET_PROTECTION_PASSWORD");

        serviceSheet.WriteSheetHeaders(localizer);
        WriteMainPriceListSheetHeaders(mainPriceListSheet, localizer);

        int rowIndex = 1;
        int serviceRowIndex = 1;

        // The Services sheet has a header in row 1 and services from row 2 on, so the lookup range
        // ends at row Count + 1. For example, 3 services give A1:B4.
        int servicesCount = services.Count + 1;

        var serviceNames = services.Select(x => x.Name).ToArray();

        // This red-font style is handed to the conditional-formatting helper for the lookup column
        // of every row that has a formula.
        ICellStyle columnStyle = workbook.CreateCellStyle();
        IFont columnFont = workbook.CreateFont();
        columnFont.Color = IndexedColors.Red.Index;
        columnStyle.SetFont(columnFont);

        foreach (MainPriceListServiceDto item in mainPriceListData)
        {
            WriteMainPriceListDataRow(mainPriceListSheet, rowIndex++, item, servicesCount, columnStyle);
        }

        // Column E (index 4) holds the VLOOKUP result, the service id, and is hidden from the
        // user.
        mainPriceListSheet.SetColumnHidden(4, true);

        // LastRowNum is zero-based with the header at 0. Five data rows give LastRowNum 5 and
        // dropDownCount 10, so the loop below prepares rows 6 to 10. With no data, LastRowNum is 0
        // and no extra rows are made.
        int dropDownCount = mainPriceListSheet.LastRowNum * 2;

        foreach (ExportServiceToExcelDto item in services)
        {
            serviceSheet.WriteDataRow(serviceRowIndex++, item);
        }

        for (int i = rowIndex; i <= dropDownCount; i++)
        {
            IRow row = mainPriceListSheet.CreateRow(i);
            row.CreateCell(4).SetCellFormula($"VLOOKUP(B{i + 1},'Services'!A1:B{servicesCount},2,0)");
            mainPriceListSheet.ApplyErrorConditionalFormattingToColumn(i, 1, 4, columnStyle);
        }

        // FileMode.Create replaces any existing file at filePath.
        using var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write);
        workbook.Write(fileStream, false);
    }

    private static void WriteMainPriceListSheetHeaders(ISheet sheet, IStringLocalizer localizer)
    {
        var row = sheet.CreateRow(0);
        row.CreateCell(0).SetCellValue(localizer["MainPriceListName"]);
        row.CreateCell(1).SetCellValue(localizer["ServiceName"]);
        row.CreateCell(2).SetCellValue(localizer["ServicePrice"]);
        row.CreateCell(3).SetCellValue(localizer["ServiceReferencePrice"]);
        row.CreateCell(4).SetCellValue(localizer["ServiceId"]);
    }

    private static void WriteMainPriceListDataRow(ISheet sheet, int rowIndex, MainPriceListServiceDto item,
        int servicesCount, ICellStyle errorStyle)
    {
        var row = sheet.CreateRow(rowIndex);

        row.CreateCell(0).SetCellValue(item.MainPriceListName);
        row.CreateCell(1).SetCellValue(item.ServiceName);
        row.CreateCell(2).SetCellValue((double)item.ServicePrice);
        row.CreateCell(3).SetCellValue((double)item.ServiceReferencePrice);
        // NPOI rows are zero-based but A1 references are one-based, so row index 1 looks up cell
        // B2. The lookup returns column 2 (the id) with an exact match (0).
        row.CreateCell(4).SetCellFormula($"VLOOKUP(B{rowIndex + 1},'Services'!A1:B{servicesCount},2,0)");

        sheet.ApplyErrorConditionalFormattingToColumn(rowIndex, 1, 4, errorStyle);
    }
}
