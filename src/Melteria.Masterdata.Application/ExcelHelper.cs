/*
 * Exports any list of objects to an .xlsx file with one text column per public property, and reads
 * the first sheet of an .xlsx stream back into one dictionary per row keyed by header text.
 * ExportListToExcel splits the list into sheets of 50,000 items, writing a localized header row
 * through CreateHeaderRow and then data rows through CreateDataRows and CreateDataCells.
 * ParseXlsxFile treats row 0 as headers and turns each later cell into a typed value through
 * GetCellValue, which reads cached formula results. The remaining extension methods write fixed
 * Name/Id sheets and add a conditional format that marks one cell when another cell holds an
 * error.
 */
using Microsoft.Extensions.Localization;
using Melteria.Masterdata;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Volo.Abp;
using Volo.Abp.BlobStoring.Azure;

public static class ExcelHelper
{
    /// <summary>
    /// Writes data to a new file at filePath, replacing any existing file; T's public properties,
    /// minus any named in ignoredColumns, become columns in the order reflection returns them, each
    /// headed by the localizer's text for the property name.
    /// </summary>
    public static void ExportListToExcel<T>(
    this IReadOnlyList<T> data,
    IStringLocalizer localizer,
    string filePath,
    IEnumerable<string>? ignoredColumns = null)
    {
        // A null list of ignored names is treated as empty, so every property is exported.
        ignoredColumns = ignoredColumns ?? Enumerable.Empty<string>();

        // Filter out ignored properties
        var properties = typeof(T).GetProperties()
            .Where(p => !ignoredColumns.Contains(p.Name)).ToArray();

        int chunkSize = 50000;
        // Ceiling division: 120,000 items give 2 full sheets plus 1 for the remaining 20,000, so 3
        // sheets; an empty list gives 0.
        int sheetCount = (data.Count / chunkSize) + (data.Count % chunkSize > 0 ? 1 : 0);

        using (var writeStream = new FileStream(filePath, FileMode.Create))
        {
            using (var workbook = new XSSFWorkbook())
            {
                // An empty list still gets one header-only sheet, so the file always holds at
                // least the header row.
                if (sheetCount == 0)
                {
                   
                    ISheet sheet1 = workbook.CreateSheet($"Sheet {1}");
                    CreateHeaderRow(properties, localizer, sheet1);
                }

                for (int i = 0; i < sheetCount; i++)
                {
                    ISheet sheet1 = workbook.CreateSheet($"Sheet {i + 1}");
                    CreateHeaderRow(properties, localizer, sheet1);

                    // Sheet i covers items from i*50000 up to but not including end; end is capped
                    // at data.Count so the last sheet holds only the remainder.
                    int start = i * chunkSize;
                    int end = Math.Min(start + chunkSize, data.Count);
                    CreateDataRows(data, properties, start, end, sheet1, chunkSize);
                }

                // The workbook is written once, after all sheets are built; false leaves the
                // stream open for the enclosing using block to close.
                workbook.Write(writeStream, false);
            }
        }
    }

    /// <summary>
    /// Writes the localized Name and Id headers into row 0, in the same column order that both
    /// WriteDataRow overloads use.
    /// </summary>
    internal static void WriteSheetHeaders(this ISheet sheet,  IStringLocalizer localizer)
    {
        IRow headerRow = sheet.CreateRow(0);
        headerRow.CreateCell(0).SetCellValue(localizer["Name"]);
        headerRow.CreateCell(1).SetCellValue(localizer["Id"]);
    }

    /// <summary>
    /// Adds a rule that gives the source cell a light red fill and thin red borders whenever
    /// ISERROR of the target cell is true; for rowIndex 2 and targetCol 3 the formula reads
    /// ISERROR(D3), and it applies only to the single cell at rowIndex and sourceCol.
    /// </summary>
    internal static void ApplyErrorConditionalFormattingToColumn(
        this ISheet sheet,
        int rowIndex,      // This is the 0-based index of the row
        int sourceCol,     // This is the 0-based index of the B column
        int targetCol,     // This is the 0-based index of the D column
        ICellStyle errorStyle)
    {
        ISheetConditionalFormatting sheetCF = sheet.SheetConditionalFormatting;

        // Reference the D column cell in the current row
        string formulaString = "ISERROR(" + GetCellReference(rowIndex, targetCol) + ")";

        IConditionalFormattingRule rule = sheetCF.CreateConditionalFormattingRule(formulaString);

        // Set fill pattern and light red color
        IPatternFormatting patternFormatting = rule.CreatePatternFormatting();
        byte red = 255;
        byte green = 189;
        byte blue = 192;
        XSSFColor lightRed = new XSSFColor(new[] { red, green, blue });
        patternFormatting.FillBackgroundColorColor = lightRed;
        patternFormatting.FillPattern = FillPattern.SolidForeground;

        // Set border formatting for red borders on B column
        IBorderFormatting borderFormatting = rule.CreateBorderFormatting();
        borderFormatting.BorderBottom = BorderStyle.Thin;
        borderFormatting.BorderLeft = BorderStyle.Thin;
        borderFormatting.BorderRight = BorderStyle.Thin;
        borderFormatting.BorderTop = BorderStyle.Thin;
        borderFormatting.BottomBorderColor = IndexedColors.Red.Index;
        borderFormatting.LeftBorderColor = IndexedColors.Red.Index;
        borderFormatting.RightBorderColor = IndexedColors.Red.Index;
        borderFormatting.TopBorderColor = IndexedColors.Red.Index;

        CellRangeAddress[] regions = {
        new CellRangeAddress(rowIndex, rowIndex, sourceCol, sourceCol)
    };

        sheetCF.AddConditionalFormatting(regions, rule);
    }

  

    /// <summary>
    /// Writes item's Name to column 0 and the string form of its Id to column 1 of a new row at
    /// rowIndex.
    /// </summary>
    internal static void WriteDataRow(this ISheet sheet, int rowIndex,ExportToExcelBaseDto? item)
    {
        IRow dataRow = sheet.CreateRow(rowIndex);
        dataRow.CreateCell(0).SetCellValue(item.Name);
        dataRow.CreateCell(1).SetCellValue(item.Id.ToString());
    }

    /// <summary>
    /// Same layout as the overload above, for the enum-based export DTO.
    /// </summary>
    internal static void WriteDataRow(this ISheet sheet, int rowIndex, ExportEnumToExcelBaseDto? item)
    {
        IRow dataRow = sheet.CreateRow(rowIndex);
        dataRow.CreateCell(0).SetCellValue(item.Name);
        dataRow.CreateCell(1).SetCellValue(item.Id.ToString());
    }

    /// <summary>
    /// Fills row with one text cell per property of data[rowIndex]; rowIndex is an index into the
    /// list, not a sheet row.
    /// </summary>
    internal static void CreateDataCells<T>(IReadOnlyList<T> data, PropertyInfo[] properties, int rowIndex, IRow row)
    {
        for (int j = 0; j < properties.Length; j++)
        {
            ICell cell = row.CreateCell(j);
            var value = properties[j].GetValue(data[rowIndex]);

            // Strings are kept out of the collection case because they are themselves IEnumerable;
            // a list holding 1 and 2 becomes "1, 2", and null becomes an empty cell.
            string cellValue = value switch
            {
                IEnumerable collection and not string => string.Join(", ", collection.Cast<object>()),
                _ => value?.ToString() ?? ""
            };

            // Every value, numbers and dates included, is stored as a string cell in its ToString
            // form.
            cell.SetCellValue(cellValue);
        }
    }

    private static void CreateHeaderRow(PropertyInfo[] properties, IStringLocalizer localizer, ISheet sheet1)
    {
        IRow headerRow = sheet1.CreateRow(0);
        for (int i = 0; i < properties.Length; i++)
        {
            headerRow.CreateCell(i).SetCellValue(localizer[properties[i].Name]);
        }
    }

    private static void CreateDataRows<T>(IReadOnlyList<T> data, PropertyInfo[] properties, int start, int end, ISheet sheet1, int chunkSize)
    {
        for (int j = start; j < end; j++)
        {
            // Item j goes to sheet row (j % chunkSize) + 1, so row 0 stays the header; for
            // example, item 50,000 lands in row 1 of the second sheet.
            IRow dataRow = sheet1.CreateRow((j % chunkSize) + 1);
            CreateDataCells(data, properties, j, dataRow);
        }
    }

    private static string GetCellReference(int rowIndex, int colIndex)
    {
        // Builds an A1-style address from 0-based indexes, e.g. row 0 and column 0 give A1.
        return new CellReference(rowIndex, colIndex).FormatAsString();
    }
    /// <summary>
    /// Reads only the first sheet; row 0 must exist, because its LastCellNum, one past the last
    /// header cell, bounds the columns read in every data row.
    /// </summary>
    public static List<Dictionary<string, object?>> ParseXlsxFile(this Stream fileStream)
    {
        using XSSFWorkbook xssfWorkbook = new XSSFWorkbook(fileStream);
        ISheet sheet = xssfWorkbook.GetSheetAt(0);
        int columnHeadingRowIndex = 0;
        int startRowIndex = 1;
        IRow headerRow = sheet.GetRow(columnHeadingRowIndex);
        short lastCellNum = headerRow.LastCellNum;
        int lastRowNum = sheet.LastRowNum;
        List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
        for (int i = startRowIndex; i <= lastRowNum; i++)
        {
            IRow row = sheet.GetRow(i);
            // Rows that are not physically present are skipped, so blank lines in the sheet
            // produce no dictionary.
            if (row == null)
            {
                continue;
            }

            Dictionary<string, object> rowData = new Dictionary<string, object>();
            for (int j = 0; j < lastCellNum; j++)
            {
                // Check and unhide the column if it is hidden
                if (sheet.IsColumnHidden(j))
                {
                    sheet.SetColumnHidden(j, false);
                }

                // Missing or blank cells become an empty string rather than null.
                object? cellValue = ExcelHelper.GetCellValue(row.GetCell(j), xssfWorkbook) ?? "";
                string headerTitle = ExcelHelper.GetHeaderCellValue(headerRow.GetCell(j)) ?? "";
                // Keys are header texts, so two columns with the same header, or several blank
                // headers that all share the key "", keep only the rightmost column's value.
                rowData[headerTitle] = cellValue;
            }

            rows.Add(rowData);
        }

        return rows;
    }

    /// <summary>
    /// Formula headers give the formula text, not its result, and numeric headers use the current
    /// culture's number formatting.
    /// </summary>
    internal static string? GetHeaderCellValue(ICell cell)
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

    /// <summary>
    /// Returns a DateTime for date-formatted numbers, a double for other numbers, a string or bool
    /// for text and boolean cells, and null for blank or missing cells.
    /// </summary>
    internal static object? GetCellValue(ICell? cell, IWorkbook workbook)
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
                // Formulas are not recalculated; the result Excel cached when the file was saved
                // is read as the type it was cached with.
                return GetCellValue(cell, cell.CachedFormulaResultType, workbook);
            default:
                return null;
        }
    }

    internal static object? GetCellValue(ICell cell, CellType resultType, IWorkbook workbook)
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
                // An error result comes back as Excel's error text, such as #DIV/0!.
                return FormulaError.ForInt(cell.ErrorCellValue).String;
            default:
                return null;
        }
    }
}
