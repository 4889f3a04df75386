/*
 * Writes schedule DTOs to an .xlsx file with NPOI: a localized header row of six columns, then one
 * row per schedule from row 1 down, with times as hh:mm text and the physician id as a string. The
 * header texts use the same localized keys the upload looks up, so changing a header key or its
 * resource text also changes what import can read.
 */
using Microsoft.Extensions.Localization;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Melteria.Masterdata.ModalityPerformerSchedule;

public static class ModalityPerformerScheduleExcelHelper
{
    public static void ExportModalityPerformerSchedulesToExcel(
        this IReadOnlyList<ModalityPerformerScheduleDto> data,
        string filePath,
        IStringLocalizer localizer)
    {
        using var workbook = new XSSFWorkbook();
        var sheet = workbook.CreateSheet(localizer["PerformerScheduleSheet"]);
        var headerRow = sheet.CreateRow(0);
        headerRow.CreateCell(0).SetCellValue(localizer["PerformerName"]);
        headerRow.CreateCell(1).SetCellValue(localizer["Day"]);
        headerRow.CreateCell(2).SetCellValue(localizer["StartTime"]);
        headerRow.CreateCell(3).SetCellValue(localizer["EndTime"]);
        headerRow.CreateCell(4).SetCellValue(localizer["MaxCapacityPerDay"]);
        headerRow.CreateCell(5).SetCellValue(localizer["PerformingPhysicianId"]);

        var rowIndex = 1;
        foreach (var item in data)
        {
            var row = sheet.CreateRow(rowIndex++);
            row.CreateCell(0).SetCellValue(item.PerformerName);
            row.CreateCell(1).SetCellValue(item.Day);
            // hh\:mm drops seconds and any days part, so 1.02:30 is written as 02:30.
            row.CreateCell(2).SetCellValue(item.Start.ToString("hh\\:mm"));
            row.CreateCell(3).SetCellValue(item.End.ToString("hh\\:mm"));
            row.CreateCell(4).SetCellValue(item.MaxCapacityPerDay);
            row.CreateCell(5).SetCellValue(item.PerformingPhysicianId.ToString());
        }

        using var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write);
        workbook.Write(fileStream, leaveOpen: false);
    }
}
