/*
 * Builds coverage-plan workbooks with NPOI and reads them back. The services export writes a data
 * sheet and a protected Services lookup sheet. Each data row gets a hidden last column whose
 * VLOOKUP formula maps the value in column D to the second column of Services, and the ServiceName
 * cell is highlighted when that lookup errors. The price-list export splits rows by Type into
 * three sheets. Both exports use CreateHeaderRow and CreateDataRows, which take columns from
 * reflected properties so headers and cells stay aligned, and ParseCoveragePlanXlsxFile reads the
 * first sheet back into one dictionary per row, keyed by header text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Melteria.Masterdata.Enums;
using Melteria.Masterdata.Service;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using Volo.Abp;

namespace Melteria.Masterdata.CoveragePlan;

public static class CoveragePlanExcelHelper
{
    public static void ExportCoveragePlanListServicesToExcel(
        this IReadOnlyList<CoveragePlanExcelDto> coveragePlanData,
        List<ExportServiceToExcelDto> services,
        IStringLocalizer localizer,
        string filePath)
    {
        // Property order from GetProperties fixes the column order for both header and data rows;
        // the hidden formula column sits at index Length, just past the last property.
        var coveragePlanExcelDtoProperties = typeof(CoveragePlanExcelDto).GetProperties().ToArray();
        var exportServiceToExcelDtoProperties = typeof(ExportServiceToExcelDto).GetProperties().ToArray();
        // FileMode.Create overwrites any existing file at filePath.
        using (var fileStream = new FileStream(filePath, FileMode.Create))
        {
            using (var excelWorkbook = new XSSFWorkbook())
            {
                // Services occupy Excel rows 2 to Count+1 under the header, so the lookup range
                // ends at row Count+1; with 3 services the range is A1:B4.
                var serviceCount = services.Count + 1;
                // Create error cell style
                ICellStyle errorStyle = excelWorkbook.CreateCellStyle();
                IFont errorFont = excelWorkbook.CreateFont();
                errorFont.Color = IndexedColors.Red.Index;
                errorStyle.SetFont(errorFont);

                var coveragePlanServicesSheet = excelWorkbook.CreateSheet("Coverage Plan Services");
                // Header row
                CreateHeaderRow(coveragePlanExcelDtoProperties, localizer, coveragePlanServicesSheet, true);

                // Freezes the header row so it stays visible while scrolling.
                coveragePlanServicesSheet.CreateFreezePane(0, 1, 0, 1);

                // Data rows
                CreateDataRows(coveragePlanData, coveragePlanExcelDtoProperties, coveragePlanServicesSheet, true, serviceCount, errorStyle);

                // Hides the formula column that holds the looked-up Id.
                coveragePlanServicesSheet.SetColumnHidden(coveragePlanExcelDtoProperties.Length, true);


                var servicesSheet = excelWorkbook.CreateSheet("Services");
                // Locks the lookup sheet against edits in Excel; VLOOKUP can still read it.
                servicesSheet.ProtectSheet("test");
                // Header row
                CreateHeaderRow(exportServiceToExcelDtoProperties, localizer, servicesSheet);

                servicesSheet.CreateFreezePane(0, 1, 0, 1);

                // Data rows
                CreateDataRows(services, exportServiceToExcelDtoProperties, servicesSheet);

                // Pre-fills rows past the data with the same formula and highlighting so rows
                // typed in later are looked up too; with 10 data rows LastRowNum is 10, so rows 11
                // to 20 get formulas, and with no data LastRowNum is 0 and the loop doesn't run.
                var firstRowIndex = coveragePlanServicesSheet.LastRowNum + 1;
                var lastRowIndex = coveragePlanServicesSheet.LastRowNum * 2;
                int serviceNameIndex = Array.FindIndex(coveragePlanExcelDtoProperties, p => p.Name == nameof(CoveragePlanExcelDto.ServiceName));;
                for (int i = firstRowIndex; i <= lastRowIndex; i++)
                {
                    var row = coveragePlanServicesSheet.CreateRow(i);
                    var cell = row.CreateCell(coveragePlanExcelDtoProperties.Length);
                    // i is 0-based, so i + 1 is the Excel row; VLOOKUP with 0 demands an exact
                    // match on the first Services column and returns the second, and TEXT with "@"
                    // yields it as text.
                    cell.SetCellFormula($"TEXT(VLOOKUP(D{i + 1},'Services'!A1:B{serviceCount},2,0), \"@\")");
                    ApplyErrorConditionalFormattingToColumnServiceName(coveragePlanServicesSheet, i, serviceNameIndex, coveragePlanExcelDtoProperties.Length, errorStyle);
                }

                // The workbook is written only after both sheets are complete; false leaves the
                // stream open for its using block to dispose.
                excelWorkbook.Write(fileStream, false);
            }
        }
    }

    public static void ExportCoveragePlanToExcel(
        this IEnumerable<CoveragePlanExcelWithPriceListsDto> data,
        IStringLocalizer localizer,
        string filePath)
    {
        using var excelWorkbook = new XSSFWorkbook();
        var parentPriceListSheet = excelWorkbook.CreateSheet("Parent Price List");
        var complementaryPriceListSheet = excelWorkbook.CreateSheet("Complementary Price List");
        var lastComplementaryPriceListSheet = excelWorkbook.CreateSheet("Last Complementary Price List");

        // Type only selects the target sheet, so it is left out of the columns.
        var coveragePlanExcelDtoProperties = typeof(CoveragePlanExcelWithPriceListsDto).GetProperties()
            .Where(p => p.Name != "Type").ToArray();

        // headers
        CreateHeaderRow(coveragePlanExcelDtoProperties, localizer, parentPriceListSheet, false);
        CreateHeaderRow(coveragePlanExcelDtoProperties, localizer, complementaryPriceListSheet, false);
        CreateHeaderRow(coveragePlanExcelDtoProperties, localizer, lastComplementaryPriceListSheet, false);

        // data
        CreateDataRows(
            data.Where(x => x.Type == CoveragePlanMainPriceListTypeEnum.Primary).ToList(),
            coveragePlanExcelDtoProperties, parentPriceListSheet, false);
        
        // Each filter enumerates data again, one pass per sheet; rows whose Type matches none of
        // the three values are written to no sheet.
        CreateDataRows(
            data.Where(x => x.Type == CoveragePlanMainPriceListTypeEnum.Complementary).ToList(),
            coveragePlanExcelDtoProperties, complementaryPriceListSheet, false);
        
        CreateDataRows(
            data.Where(x => x.Type == CoveragePlanMainPriceListTypeEnum.LastComplementary).ToList(),
            coveragePlanExcelDtoProperties, lastComplementaryPriceListSheet, false);

        // The file is opened only after all sheets are filled, so an exception while building
        // leaves any existing file untouched.
        using var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write);
        excelWorkbook.Write(fileStream, false);
    }

    /// <summary>
    /// Writes row 0 with each property name passed through the localizer, plus, with withServiceId,
    /// an Id header over the hidden formula column.
    /// </summary>
    static void CreateHeaderRow(
        PropertyInfo[] properties,
        IStringLocalizer localizer,
        ISheet sheet,
        bool withServiceId = false)
    {
        var headerRow = sheet.CreateRow(0);
        for (int i = 0; i < properties.Length; i++)
        {
            headerRow.CreateCell(i).SetCellValue(localizer[properties[i].Name]);
        }

        if (withServiceId)
        {
            headerRow.CreateCell(properties.Length).SetCellValue(localizer[nameof(CoveragePlanExcelDto.Id)]);
        }
    }

    /// <summary>
    /// Writes item k of data to sheet row k + 1, below the header; with withServiceId each row also
    /// gets the lookup formula in column properties.Length and the error highlighting on its
    /// ServiceName cell.
    /// </summary>
    private static void CreateDataRows<T>(
        IReadOnlyList<T> data,
        PropertyInfo[] properties,
        ISheet sheet,
        bool withServiceId = false,
        int serviceCount = 0,
        ICellStyle errorStyle = null)
    {
        int serviceNameIndex = Array.FindIndex(properties, p => p.Name == nameof(CoveragePlanExcelDto.ServiceName));
        
        // Data rows
        for (int i = 1; i <= data.Count(); i++)
        {
            var dataRow = sheet.CreateRow(i);
            CreateDataCells(data, properties, i - 1, dataRow);

            if (withServiceId)
            {
                var cell = dataRow.CreateCell(properties.Length);
                cell.SetCellFormula($"TEXT(VLOOKUP(D{i + 1},'Services'!A1:B{serviceCount},2,0), \"@\")");
                
                ApplyErrorConditionalFormattingToColumnServiceName(sheet, i, serviceNameIndex, properties.Length, errorStyle);
            }
        }
    }

    /// <summary>
    /// Fills one cell per property for data[rowIndex]; null becomes an empty string and sequences
    /// of reference types are joined with ", ". A string is IEnumerable&lt;char&gt;, not
    /// IEnumerable&lt;object&gt;, so it is written whole, and a List&lt;int&gt; doesn't match
    /// either and falls back to ToString.
    /// </summary>
    private static void CreateDataCells<T>(
        IReadOnlyList<T> data,
        PropertyInfo[] properties,
        int rowIndex,
        IRow row)
    {
        for (int j = 0; j < properties.Length; j++)
        {
            var cell = row.CreateCell(j);
            var value = properties[j].GetValue(data[rowIndex]);
            cell.SetCellValue(value is IEnumerable<object> enumerable
                ? string.Join(", ", enumerable)
                : value?.ToString() ?? "");
        }
    }
    
    /// <summary>
    /// Adds a single-cell rule to one row's ServiceName cell that applies a pink fill and red thin
    /// borders whenever the formula cell in the same row evaluates to an error, such as #N/A from
    /// an unmatched VLOOKUP; it is called once per row.
    /// </summary>
    private static void ApplyErrorConditionalFormattingToColumnServiceName(
        ISheet sheet,
        int rowIndex, 
        int serviceNameColIndex, 
        int serviceIdColIndex, 
        ICellStyle errorStyle)
    {
        ISheetConditionalFormatting sheetCF = sheet.SheetConditionalFormatting;
        string formula = $"ISERROR({GetCellReference(rowIndex, serviceIdColIndex)})";
        IConditionalFormattingRule rule = sheetCF.CreateConditionalFormattingRule(formula);
        IPatternFormatting patternFmt = rule.CreatePatternFormatting();
        var fillBackgroundColor = new XSSFColor(new byte[] { 255, 189, 192 });
        patternFmt.FillBackgroundColorColor = fillBackgroundColor;
        patternFmt.FillPattern = FillPattern.SolidForeground;
        IBorderFormatting borderFmt = rule.CreateBorderFormatting();
        borderFmt.BorderBottom = BorderStyle.Thin;
        borderFmt.BorderLeft = BorderStyle.Thin;
        borderFmt.BorderRight = BorderStyle.Thin;
        borderFmt.BorderTop = BorderStyle.Thin;
        borderFmt.BottomBorderColor = IndexedColors.Red.Index;
        borderFmt.LeftBorderColor = IndexedColors.Red.Index;
        borderFmt.RightBorderColor = IndexedColors.Red.Index;
        borderFmt.TopBorderColor = IndexedColors.Red.Index;

        var regions = new[] { new CellRangeAddress(rowIndex, rowIndex, serviceNameColIndex, serviceNameColIndex) };
        sheetCF.AddConditionalFormatting(regions, rule);
    }

    /// <summary>
    /// Converts 0-based indices to an A1 reference; row 4, column 10 gives K5.
    /// </summary>
    private static string GetCellReference(int rowIndex, int colIndex)
    {
        return new CellReference(rowIndex, colIndex).FormatAsString();
    }

        /// <summary>
        /// A formula header yields its formula text, not its result, and blank or error cells give
        /// null.
        /// </summary>
        static string? GetHeaderCellValue(ICell cell)
    {
        if (cell == null) return null;
        return cell.CellType switch
        {
            CellType.String => cell.StringCellValue,
            CellType.Numeric => cell.NumericCellValue.ToString(),
            CellType.Boolean => cell.BooleanCellValue.ToString(),
            CellType.Formula => cell.CellFormula,
            _ => null
        };
    }
    
    /// <summary>
    /// Reads the first sheet into one dictionary per existing data row, keyed by header text and
    /// holding typed cell values.
    /// </summary>
    public static List<Dictionary<string, object>> ParseCoveragePlanXlsxFile(this Stream fileStream, IStringLocalizer localizer, bool withServiceId = false)
    {
        using var workbook = new XSSFWorkbook(fileStream);
        // Rejects workbooks with more than two sheets, the number the services export writes.
        if (workbook.NumberOfSheets > 2)
        {
            throw new UserFriendlyException(localizer["ErrorCode:Masterdata:424"], logLevel: LogLevel.Warning);
        }
        var sheet = workbook.GetSheetAt(0);
        
        var headerRowIndex = 0; // First row contains headers (default)
        var dataStartRowIndex = 1; // Data starts from second row
        var headerRow = sheet.GetRow(headerRowIndex);
        // LastCellNum is one past the last header cell index, so it equals the column count and
        // the inner loop uses <.
        var cellCount = headerRow.LastCellNum;
        // LastRowNum is the 0-based index of the last row, hence <= in the loop.
        var rowCount = sheet.LastRowNum;

        var allRows = new List<Dictionary<string, object>>();
        
        // Un-hides the last column, which in exported files is the formula column; this only
        // changes the in-memory workbook.
        sheet.SetColumnHidden(cellCount - 1, false);

        for (var rowIndex = dataStartRowIndex; rowIndex <= rowCount; rowIndex++)
        {
            var currentRow = sheet.GetRow(rowIndex);
            var rowData = new Dictionary<string, object>();
            // Rows that were never created are skipped, so list positions need not match sheet
            // rows.
            if (currentRow != null)
            {
                for (var cellIndex = 0; cellIndex < cellCount; cellIndex++)
                {
                    var cell = currentRow.GetCell(cellIndex);
                    
                    // Missing cells read as an empty string so each row carries every header key.
                    var value = GetCellValue(cell, workbook) ?? "";
                    var headerName = GetHeaderCellValue(headerRow.GetCell(cellIndex)) ?? "";
                    // Columns whose headers read the same overwrite each other; the rightmost
                    // wins.
                    rowData[headerName] = value;
                }
                allRows.Add(rowData);
            }
        }

        return allRows;
    }

    

    /// <summary>
    /// Maps a cell to string, bool, DateTime for date-formatted numbers, or double. Formula cells
    /// are not recalculated; their cached result is used, so the lookup column yields the value
    /// Excel last computed.
    /// </summary>
    private static object GetCellValue(ICell cell, IWorkbook workbook)
    {
        if (cell == null) return null;
        
        switch (cell.CellType)
        {
            case CellType.String:
                return cell.StringCellValue;
            case CellType.Numeric:
                if (DateUtil.IsCellDateFormatted(cell))
                    return cell.DateCellValue;
                else
                    return cell.NumericCellValue;
            case CellType.Boolean:
                return cell.BooleanCellValue;
            case CellType.Formula:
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
                    return cell.DateCellValue;
                else
                    return cell.NumericCellValue;
            case CellType.Boolean:
                return cell.BooleanCellValue;
            // Error results come back as their Excel code, such as #N/A for a failed lookup, so
            // the caller gets a string rather than null.
            case CellType.Error:
                workbook.GetCreationHelper().CreateFormulaEvaluator();
                return FormulaError.ForInt(cell.ErrorCellValue).String;
            default:
                return null;
        }
    }
}
