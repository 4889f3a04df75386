/*
 * Writes procedure schedule DTOs to an .xlsx file with one sheet: a header row of localized column
 * titles, then one row per DTO in input order. The header keys are the same localizer keys the
 * upload method looks cells up by, so changing a key here affects reading the file back.
 */
using Microsoft.Extensions.Localization;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Melteria.Masterdata.ModalityProcedureSchedule;

public static class ModalityProcedureScheduleExcelHelper
{
    public static void ExportModalityProcedureSchedulesToExcel(this IReadOnlyList<ModalityProcedureScheduleDto> data,
        string filePath, IStringLocalizer localizer)
    {
        using var workbook = new XSSFWorkbook();

        var sheet = workbook.CreateSheet(localizer["ProcedureScheduleSheet"].Value);
        var headerRow = sheet.CreateRow(0);
        headerRow.CreateCell(0).SetCellValue(localizer["ServiceName"].Value);
        headerRow.CreateCell(1).SetCellValue(localizer["Day"].Value);
        headerRow.CreateCell(2).SetCellValue(localizer["StartTime"].Value);
        headerRow.CreateCell(3).SetCellValue(localizer["EndTime"].Value);
        headerRow.CreateCell(4).SetCellValue(localizer["MaxCapacityPerHour"].Value);
        headerRow.CreateCell(5).SetCellValue(localizer["ServiceId"].Value);

        var rowIndex = 1;
        foreach (var item in data)
        {
            var row = sheet.CreateRow(rowIndex++);
            row.CreateCell(0).SetCellValue(item.ServiceName);
            row.CreateCell(1).SetCellValue(item.Day);
            // Times are written as hh:mm text, so 8:30 becomes "08:30". The format has no days
            // component, so any whole days in the TimeSpan do not appear.
            row.CreateCell(2).SetCellValue(item.Start.ToString(@"hh\:mm"));
            row.CreateCell(3).SetCellValue(item.End.ToString(@"hh\:mm"));
            row.CreateCell(4).SetCellValue(item.MaxCapacityPerHour);
            row.CreateCell(5).SetCellValue(item.ServiceId.ToString());
        }

        // FileMode.Create overwrites any existing file at filePath.
        using var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write);
        workbook.Write(stream, false);
    }
}
