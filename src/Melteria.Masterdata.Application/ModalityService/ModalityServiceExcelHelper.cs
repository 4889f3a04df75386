using Melteria.Masterdata.Service;
using Microsoft.Extensions.Localization;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Volo.Abp.Data;

namespace Melteria.Masterdata.ModalityService;

public static class ModalityServiceExcelHelper
{
   

    /// <summary>
    /// Exports a list of <see cref="ModalityServiceDto"/> objects to an Excel workbook and saves it to the specified file path.
    /// </summary>
    /// <remarks>This method creates two sheets in the Excel workbook: one for modality data and another for
    /// service data. The modality sheet includes columns for modality name, service name, time consumed, and service
    /// ID. The services sheet lists all provided services.</remarks>
    /// <param name="modalityData">The collection of modality service data to be exported. Each <see cref="ModalityServiceDto"/> represents a
    /// modality service entry. Cannot be null.</param>
    /// <param name="services">The list of services to include in the export. Each <see cref="ExportServiceToExcelDto"/> represents a service
    /// entry. Cannot be null.</param>
    /// <param name="filePath">The path where the Excel file will be saved. The file path must be writable and include the file name with a
    /// valid extension (e.g., ".xlsx").</param>
    /// <param name="localizer">A localizer used to provide localized string resources for sheet names and column headers in the Excel file.
    /// Cannot be null.</param>
    public static void ExportModalityServicesToExcel(this IReadOnlyList<ModalityServiceDto> modalityData, List<ExportServiceToExcelDto> services,
        string filePath, IStringLocalizer localizer)
    {
          using var workbook = new XSSFWorkbook();

        // Create the main "Modality" sheet
        var modalitySheet = workbook.CreateSheet(localizer["ModalitySheet"]);

        // Create the "Services" sheet
        var servicesSheet = workbook.CreateSheet("Services");
        // Locked so users cannot edit the lookup source that the VLOOKUP formulas read.
        servicesSheet.ProtectSheet("Melteria");

        // Write the headers to the "Services" sheet
        servicesSheet.WriteSheetHeaders(localizer);

        // Write the headers to the modality sheet
        WriteModalitySheetHeaders(modalitySheet, localizer);

        // Write the data rows to the "Modality" sheet
        var rowIndex = 1;
        var dataRowIndex = 1;
        // Row 0 of the Services sheet is the header, so data ends at 1-based row count + 1. With 3
        // services the lookup range is A1:B4.
        var servicesCount = services.Count + 1; 
        // for modality sheet, we need to make it a bit easier on the user to know which services didn't match the one they provided
        var serviceNames = services.Select(x => x.Name).ToArray();
        // Red-font style that the conditional formatting applies when a service name does not
        // resolve.
        var errorStyle = workbook.CreateCellStyle();
        var font = workbook.CreateFont();
        font.Color = IndexedColors.Red.Index;
        errorStyle.SetFont(font);
        foreach (var item in modalityData)
        {
            // Data starts at row 1, directly under the header row written at row 0.
            WriteModalityDataRow(modalitySheet, rowIndex++, item, servicesCount, errorStyle);
        }

        // Hide Services ID column
                modalitySheet.SetColumnHidden(3, true);

        // LastRowNum is zero-based, so with 10 data rows it is 10 and formulas run up to row 20.
        // The empty rows added this way give users room to add services whose id still resolves.
        // With no data rows it is 0, and no extra rows are made.
        var lastLookupRowIndex = modalitySheet.LastRowNum * 2;
        // Populate the Services sheet and add lookup cells in the modality sheet
        foreach (var service in services)
        {
            // The Services sheet also starts at row 1, below its header, so its rows line up with
            // the lookup range size.
            servicesSheet.WriteDataRow(dataRowIndex++, service);
        }

        for (var i = rowIndex; i <= lastLookupRowIndex; i++)
        {
            var row = modalitySheet.CreateRow(i);
            // Excel rows are 1-based, so sheet row i is row i + 1 in the formula. The last
            // argument 0 forces an exact match on the name in column B.
            row.CreateCell(3).SetCellFormula($"VLOOKUP(B{i + 1},'Services'!A1:B{servicesCount},2,0)");
            modalitySheet.ApplyErrorConditionalFormattingToColumn(rowIndex: i, sourceCol: 1, targetCol: 3, errorStyle);
        }

        // Save the workbook to the file path
        using var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write);
        workbook.Write(stream, false);
    }

    /// <summary>
    /// Writes the header row to the specified worksheet for modality data export.
    /// </summary>
    /// <remarks>This method adds column headers for modality name, service name, time consumed, and service ID
    /// to the first row of the provided worksheet. It is typically used in the context of a larger data export
    /// process.</remarks>
    /// <param name="sheet">The worksheet to which the header row will be written. Must not be null.</param>
    /// <param name="localizer">The localizer used to retrieve localized header strings for the worksheet columns. Must not be null.</param>
    private static void WriteModalitySheetHeaders(ISheet sheet, IStringLocalizer localizer)
    {
        var headerRow = sheet.CreateRow(0);
        headerRow.CreateCell(0).SetCellValue(localizer["ModalityName"]);
        headerRow.CreateCell(1).SetCellValue(localizer["ServiceName"]);
        headerRow.CreateCell(2).SetCellValue(localizer["TimeConsumed"]);
        headerRow.CreateCell(3).SetCellValue(localizer["ServiceId"]);
    }

    /// <summary>
    /// Writes a data row for a modality service, including the modality name, service name, time consumed, and a lookup
    /// formula for the service ID, to the specified Excel sheet.
    /// </summary>
    /// <remarks>The method applies error highlighting to the relevant cells if data is missing or lookup
    /// fails, using the provided error style. The lookup formula references the 'Services' sheet to resolve the service
    /// ID based on the service name.</remarks>
    /// <param name="sheet">The Excel sheet to which the data row will be written. Must not be null.</param>
    /// <param name="rowIndex">The zero-based index of the row to write the data to. Must be greater than or equal to zero.</param>
    /// <param name="item">The modality service data to write to the sheet. Must contain valid modality and service information.</param>
    /// <param name="servicesCount">The number of services present in the 'Services' sheet, used to construct the lookup formula. Must be greater
    /// than zero.</param>
    /// <param name="errorStyle">The cell style to apply to cells containing errors, such as missing modality or service names or lookup
    /// failures. Must not be null.</param>
    private static void WriteModalityDataRow(ISheet sheet, int rowIndex, ModalityServiceDto item, int servicesCount, ICellStyle errorStyle)
    {
        var row = sheet.CreateRow(rowIndex);
        row.CreateCell(0).SetCellValue(item.ModalityName);
        row.CreateCell(1).SetCellValue(item.ServiceName);
        row.CreateCell(2).SetCellValue((double)item.TimeConsumed);
        // Same lookup as the empty rows: the name in column B is matched exactly against the
        // Services sheet, and its second column fills the hidden id cell.
        row.CreateCell(3).SetCellFormula($"VLOOKUP(B{rowIndex + 1},'Services'!A1:B{servicesCount},2,0)");
        sheet.ApplyErrorConditionalFormattingToColumn(rowIndex, sourceCol: 1, targetCol: 3, errorStyle);
    }
}
