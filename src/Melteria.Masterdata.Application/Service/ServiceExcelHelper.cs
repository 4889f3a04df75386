/*
 * Builds a services workbook with NPOI and reads such a workbook back as rows keyed by header
 * text. Export writes one main sheet from the ExportFullServiceToExcelDto properties and five
 * password-protected reference sheets. It adds hidden formula columns 30 to 34 that look up each
 * row's body part, classification, service group, service type and exam gender in those sheets.
 * The sheet names passed to CreateSheet must match the names inside the formulas exactly, and the
 * item counts taken before writing set each lookup range. Parsing reads only the first sheet and
 * evaluates formula cells, so the hidden lookup columns come back as values.
 */
using Melteria.Masterdata.BodyPart;
using Melteria.Masterdata.Classification;
using Melteria.Masterdata.ServiceGroup;
using Microsoft.Extensions.Localization;
using Melteria.Masterdata;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Melteria.Masterdata.Service
{
    public static class ServiceExcelHelper
    {
        public static void ExportServicesToExcel(
            this IReadOnlyList<ExportFullServiceToExcelDto> servicesListData,
            List<ExportBodyPartToExcelDto> bodyParts,
            List<ExportClassificationToExcelDto> classifications,
            List<ExportServiceGroupToExcelDto> serviceGroups,
            List<ExportEnumToExcelBaseDto> examGender,
            List<ExportEnumToExcelBaseDto> serviceTypes,
            string filePath,
            IStringLocalizer localizer)
        {
            using (var workbook = new XSSFWorkbook())
            {
                // The same property array drives both the header row and the data cells, so header
                // and value columns stay aligned whatever order reflection returns.
                var properties = typeof(ExportFullServiceToExcelDto).GetProperties();

                // Main sheet
                var sheet = workbook.CreateSheet(localizer["ServicesSheet"]!);

                // Reference sheets
                var bodyPartsSheet = workbook.CreateSheet("BodyParts");
                // Each reference sheet is locked with the same fixed password; the main sheet's
                // formulas only read from these sheets, so protection does not affect the lookups.
                bodyPartsSheet.ProtectSheet("Melteria");

                ExcelHelper.WriteSheetHeaders(bodyPartsSheet, localizer);

                var classificationsSheet = workbook.CreateSheet("Classifications");
                classificationsSheet.ProtectSheet("Melteria");

                ExcelHelper.WriteSheetHeaders(classificationsSheet, localizer);

                var serviceGroupsSheet = workbook.CreateSheet("ServiceGroups");
                serviceGroupsSheet.ProtectSheet("Melteria");
                ExcelHelper.WriteSheetHeaders(serviceGroupsSheet, localizer);

                var examGenderSheet = workbook.CreateSheet("ExamGender");
                examGenderSheet.ProtectSheet("Melteria");
                ExcelHelper.WriteSheetHeaders(examGenderSheet, localizer);

                var serviceTypesSheet = workbook.CreateSheet("ServiceTypes");
                serviceTypesSheet.ProtectSheet("Melteria");
                ExcelHelper.WriteSheetHeaders(serviceTypesSheet, localizer);

                // Fill reference sheets and keep track of counts
                int bodyPartRow = 1;
                int classificationRow = 1;
                int serviceGroupRow = 1;

                int examGenderRow = 1; int serviceTypeRow = 1;

                // Count plus one is the last spreadsheet row of the lookup range: row 1 holds the
                // headers and items start at row 2. For example, 3 body parts give the range
                // A1:B4.
                var bodyPartsCount = bodyParts.Count + 1;
                var bodyPartNames = bodyParts.Select(x => x.Name).ToArray();

                var classificationsCount = classifications.Count + 1;
                var classificationNames = classifications.Select(x => x.Name).ToArray();

                var serviceGroupsCount = serviceGroups.Count + 1;
                var serviceGroupNames = serviceGroups.Select(x => x.Name).ToArray();

                var examGenderCount = examGender.Count + 1;
                var examGenderNames = examGender.Select(x => x.Name).ToArray();

                var serviceTypesCount = serviceTypes.Count + 1;
                var serviceTypeNames = serviceTypes.Select(x => x.Name).ToArray();

                var errorStyle = workbook.CreateCellStyle();
                var errorFont = workbook.CreateFont();
                errorFont.Color = IndexedColors.Red.Index;
                errorStyle.SetFont(errorFont);
                // Columns 30 to 34 (AE to AI) hold the lookup formulas written for every data row
                // and are kept out of view in the main sheet.
                for (var col = 30; col < 35; col++) sheet.SetColumnHidden(col, true);

                // Create header row
                CreateHeaderCells(properties, localizer, sheet);

                // Fill main sheet data
                CreateDataRows(servicesListData, properties, sheet, bodyPartsCount, classificationsCount, serviceGroupsCount, examGenderCount, serviceTypesCount, errorStyle);

                // Counters start at row index 1, below the header row, which matches the ranges
                // built from the counts above.
                foreach (var bodyPart in bodyParts)
                {
                    ExcelHelper.WriteDataRow(bodyPartsSheet, bodyPartRow++, bodyPart);
                }

                foreach (var classification in classifications)
                {
                    ExcelHelper.WriteDataRow(classificationsSheet, classificationRow++, classification);
                }

                foreach (var serviceGroup in serviceGroups)
                {
                    ExcelHelper.WriteDataRow(serviceGroupsSheet, serviceGroupRow++, serviceGroup);
                }
                foreach (var item in examGender)
                {
                    ExcelHelper.WriteDataRow(examGenderSheet, examGenderRow++, item);
                }

                foreach (var item in serviceTypes)
                {
                    ExcelHelper.WriteDataRow(serviceTypesSheet, serviceTypeRow++, item);
                }

                // Adds formula-only rows after the data so services typed in later also get
                // lookups. With 10 services LastRowNum is 10, so rows 11 to 20 are added; with no
                // services LastRowNum is 0, start is 1 and end is 0, so no rows are added.
                int start = sheet.LastRowNum + 1, end = sheet.LastRowNum * 2;

                for (var row = start; row <= end; row++)
                {
                    var currentRow = sheet.CreateRow(row);
                    // NPOI row indexes are 0-based while formula references are 1-based, hence row
                    // + 1: row 11 looks up N12. The final 0 asks VLOOKUP for an exact match, 2
                    // returns the second column of the reference sheet, and TEXT with "@" returns
                    // the result as text.
                    currentRow.CreateCell(30).SetCellFormula($"TEXT(VLOOKUP(N{row + 1},'BodyParts'!A1:B{bodyPartsCount},2,0), \"@\")");
                    // Each call pairs the visible input column, here 13 (N), with its formula
                    // column 30, passing the red-font style; the other four calls pair O, Q, P and
                    // Z the same way.
                    ExcelHelper.ApplyErrorConditionalFormattingToColumn(sheet, row, 13, 30, errorStyle);

                    currentRow.CreateCell(31).SetCellFormula($"TEXT(VLOOKUP(O{row + 1},'Classifications'!A1:B{classificationsCount},2,0), \"@\")");
                    ExcelHelper.ApplyErrorConditionalFormattingToColumn(sheet, row, 14, 31, errorStyle);

                    currentRow.CreateCell(32).SetCellFormula($"TEXT(VLOOKUP(Q{row + 1},'ServiceGroups'!A1:B{serviceGroupsCount},2,0), \"@\")");
                    ExcelHelper.ApplyErrorConditionalFormattingToColumn(sheet, row, 16, 32, errorStyle);

                    currentRow.CreateCell(33).SetCellFormula($"TEXT(VLOOKUP(P{row + 1},'ServiceTypes'!A1:B{serviceTypesCount},2,0), \"@\")");
                    ExcelHelper.ApplyErrorConditionalFormattingToColumn(sheet, row, 15, 33, errorStyle);

                    currentRow.CreateCell(34).SetCellFormula($"TEXT(VLOOKUP(Z{row + 1},'ExamGender'!A1:B{examGenderCount},2,0), \"@\")");
                    ExcelHelper.ApplyErrorConditionalFormattingToColumn(sheet, row, 25, 34, errorStyle);


                }
                // FileMode.Create replaces any existing file at filePath, and the stream is
                // disposed before the workbook when the block ends.
                using var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write);
                workbook.Write(fileStream);
            }
        }

        /// <summary>
        /// Returns one dictionary per existing row below the header, mapping header text to the
        /// cell value, with an empty string standing in for null. The first row of the first sheet
        /// must exist, since its LastCellNum is read without a null check.
        /// </summary>
        public static List<Dictionary<string, object?>> ParseServiceXlsxFile(this Stream fileStream)
        {
            using var workbook = new XSSFWorkbook(fileStream);
            var sheet = workbook.GetSheetAt(0);

            const int headerRowIndex = 0;
            const int startRowIndex = 1;
            var headerRow = sheet.GetRow(headerRowIndex);
            // LastCellNum is one past the last cell index, so the loop bound j <
            // lastHeaderCellIndex covers every header column, including the hidden ones.
            short lastHeaderCellIndex = headerRow.LastCellNum;
            int lastRowIndex = sheet.LastRowNum;
            var formulaEvaluator = workbook.GetCreationHelper().CreateFormulaEvaluator();

            var result = new List<Dictionary<string, object?>>();
            for (int i = startRowIndex; i <= lastRowIndex; i++)
            {
                var row = sheet.GetRow(i);
                // Only rows absent from the sheet are skipped. Rows that exist but have no input,
                // such as the formula-only rows added at export, are still returned with empty
                // values.
                if (row == null) continue;
                var rowData = new Dictionary<string, object?>();
                for (int j = 0; j < lastHeaderCellIndex; j++)
                {
                    // This clears the hidden flag only on the workbook loaded in memory; reading
                    // cells does not depend on it.
                    if (sheet.IsColumnHidden(j))
                    {
                        sheet.SetColumnHidden(j, false);
                    }
                    var cell = row.GetCell(j);
                    // Formula cells are evaluated so the hidden lookup columns yield their current
                    // result instead of the formula text.
                    object? cellValue = cell != null && cell.CellType == CellType.Formula
                        ? ExcelHelper.GetCellValue(cell, formulaEvaluator.EvaluateFormulaCell(cell), workbook)
                        : ExcelHelper.GetCellValue(cell, workbook);

                    // A missing header cell gives the key "", and when two columns share the same
                    // header text, the later column overwrites the earlier value in rowData.
                    string headerTitle = ExcelHelper.GetHeaderCellValue(headerRow.GetCell(j)) ?? "";

                    rowData[headerTitle] = cellValue ?? "";
                }
                result.Add(rowData);
            }
            return result;
        }

        /// <summary>
        /// Writes row 0: one localized header per DTO property, then five extra headers placed
        /// right after the last property column.
        /// </summary>
        private static void CreateHeaderCells(PropertyInfo[] properties, IStringLocalizer localizer, ISheet sheet)
        {
            var row = sheet.CreateRow(0);
            for (int i = 0; i < properties.Length; i++)
            {
                row.CreateCell(i).SetCellValue(localizer[properties[i].Name]);
            }
            // The order here matches the formula columns 30 to 34. These headers land above those
            // columns only when the DTO exposes exactly 30 properties, since they start at
            // properties.Length.
            string[] extraHeaders = ["BodyPartId", "ClassificationId", "ServiceGroupId", "ServiceTypeId", "ExamGenderId"];
            for (int i = 0; i < extraHeaders.Length; i++)
            {
                row.CreateCell(properties.Length + i).SetCellValue(localizer[extraHeaders[i]]);
            }
        }

        /// <summary>
        /// Writes one sheet row per item, starting at row index 1, and adds the five lookup
        /// formulas with error highlighting to each row. The counts are the same last-row numbers
        /// used for the extra rows in ExportServicesToExcel.
        /// </summary>
        private static void CreateDataRows<T>(
            IReadOnlyList<T> data,
            PropertyInfo[] properties,
            ISheet sheet,
            int bodyPartsCount,
            int classificationsCount,
            int serviceGroupsCount,
            int examGenderCount,
            int serviceTypesCount,
            ICellStyle? errorStyle = null)
        {
            int serviceNameIndex = Array.FindIndex(properties, p => p.Name == "ServiceName");
            // Row index 1 holds item 0 and its formulas refer to spreadsheet row 2, so the loop
            // runs from 1 to Count and reads item rowIndex - 1.
            for (int rowIndex = 1; rowIndex <= data.Count(); rowIndex++)
            {
                var row = sheet.CreateRow(rowIndex);
                // Fills the property columns of this row from the item at rowIndex - 1; the
                // formula cells that follow go into the separate columns 30 to 34.
                ExcelHelper.CreateDataCells(data, properties, rowIndex - 1, row);

                // BodyPart formula
                row.CreateCell(30).SetCellFormula($"TEXT(VLOOKUP(N{rowIndex + 1},'BodyParts'!A1:B{bodyPartsCount},2,0), \"@\")");
                ExcelHelper.ApplyErrorConditionalFormattingToColumn(sheet, rowIndex, 13, 30, errorStyle);

                // Classification formula
                row.CreateCell(31).SetCellFormula($"TEXT(VLOOKUP(O{rowIndex + 1},'Classifications'!A1:B{classificationsCount},2,0), \"@\")");
                ExcelHelper.ApplyErrorConditionalFormattingToColumn(sheet, rowIndex, 14, 31, errorStyle);

                // ServiceGroup formula
                row.CreateCell(32).SetCellFormula($"TEXT(VLOOKUP(Q{rowIndex + 1},'ServiceGroups'!A1:B{serviceGroupsCount},2,0), \"@\")");
                ExcelHelper.ApplyErrorConditionalFormattingToColumn(sheet, rowIndex, 16, 32, errorStyle);

                // ServiceType formula
                row.CreateCell(33).SetCellFormula($"TEXT(VLOOKUP(P{rowIndex + 1},'ServiceTypes'!A1:B{serviceTypesCount},2,0), \"@\")");
                ExcelHelper.ApplyErrorConditionalFormattingToColumn(sheet, rowIndex, 15, 33, errorStyle);

                // ExamGender formula
                row.CreateCell(34).SetCellFormula($"TEXT(VLOOKUP(Z{rowIndex + 1},'ExamGender'!A1:B{examGenderCount},2,0), \"@\")");
                ExcelHelper.ApplyErrorConditionalFormattingToColumn(sheet, rowIndex, 25, 34, errorStyle);

            }
        }
    }
}
