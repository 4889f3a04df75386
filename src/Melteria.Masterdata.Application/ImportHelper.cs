/*
 * Reads the first sheet of an .xlsx stream into one dictionary per data row, keyed by header text.
 * It serves layouts whose headers sit at row index 5, with data starting directly below.
 * ParseXlsxFile walks the rows, and its private GetHeaderCellValue and GetCellValue helpers turn
 * cells into keys and typed values the same way ExcelHelper's do, without changing hidden columns.
 */
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.IO;

public static class ImportHelper
{
    public static List<Dictionary<string, object?>> ParseXlsxFile(Stream fileStream)
    {
        using XSSFWorkbook workbook = new XSSFWorkbook(fileStream);
        ISheet sheet = workbook.GetSheetAt(0);
        // Rows 0 to 4 are ignored; the header must be at index 5, otherwise GetRow returns null
        // and reading LastCellNum throws.
        int headerRowIndex = 5;
        int dataStartRowIndex = 6;

        IRow headerRow = sheet.GetRow(headerRowIndex);
        // LastCellNum is one past the last header cell, so columns to the right of the header are
        // never read.
        short lastCellIndex = headerRow.LastCellNum;
        int lastRowNum = sheet.LastRowNum;

        List<Dictionary<string, object>> parsedData = new List<Dictionary<string, object>>();

        for (int i = dataStartRowIndex; i <= lastRowNum; i++)
        {
            IRow dataRow = sheet.GetRow(i);
            if (dataRow == null)
            {
                continue;
            }

            Dictionary<string, object> rowData = new Dictionary<string, object>();

            for (int j = 0; j < lastCellIndex; j++)
            {
                // Blank or missing cells map to ""; duplicate header texts keep only the rightmost
                // column's value.
                object? cellValue = GetCellValue(dataRow.GetCell(j), workbook) ?? "";
                string key = GetHeaderCellValue(headerRow.GetCell(j)) ?? "";

                rowData[key] = cellValue;
            }

            parsedData.Add(rowData);
        }

        return parsedData;
    }

    private static string? GetHeaderCellValue(ICell cell)
    {
        if (cell == null)
        {
            return null;
        }

        return cell.CellType switch
        {
            CellType.String => cell.StringCellValue,
            CellType.Numeric => cell.NumericCellValue.ToString(),
            CellType.Boolean => cell.BooleanCellValue.ToString(),
            CellType.Formula => cell.CellFormula,
            _ => null,
        };
    }

    private static object? GetCellValue(ICell? cell, IWorkbook workbook)
    {
        if (cell == null)
        {
            return null;
        }

        switch (cell.CellType)
        {
            case CellType.String:
                return cell.StringCellValue;
            case CellType.Numeric:
                if (DateUtil.IsCellDateFormatted(cell))
                {
                    return cell.DateCellValue;
                }

                return cell.NumericCellValue;
            case CellType.Boolean:
                return cell.BooleanCellValue;
            case CellType.Formula:
                // Formula cells give their cached result, with no recalculation.
                return GetCellValue(cell, cell.CachedFormulaResultType, workbook);
            default:
                return null;
        }
    }

    private static object? GetCellValue(ICell cell, CellType resultType, IWorkbook workbook)
    {
        switch (resultType)
        {
            case CellType.String:
                return cell.StringCellValue;
            case CellType.Numeric:
                if (DateUtil.IsCellDateFormatted(cell))
                {
                    return cell.DateCellValue;
                }

                return cell.NumericCellValue;
            case CellType.Boolean:
                return cell.BooleanCellValue;
            case CellType.Error:
                workbook.GetCreationHelper().CreateFormulaEvaluator();
                return FormulaError.ForInt(cell.ErrorCellValue).String;
            default:
                return null;
        }
    }
}
