/*
 * Checks ImportHelper.ParseXlsxFile on an in-memory workbook: headers sit in the sixth row and
 * each later data row becomes a dictionary keyed by those headers.
 */
using NPOI.XSSF.UserModel;

namespace Melteria.Masterdata.Tests;

public class ImportHelperTests
{
    [Fact]
    public void A_sheet_is_read_from_its_sixth_row_headers_one_dictionary_per_data_row()
    {
        var workbook = new XSSFWorkbook();
        var sheet = workbook.CreateSheet();
        string[][] rows = [["Name", "Code"], ["MRI", "M1"], [], ["CT"]];
        for (var i = 0; i < rows.Length; i++)
        {
            if (rows[i].Length > 0)
            {
                // Index 5 is the sixth row. The empty array leaves index 7 uncreated, and the
                // expected result shows that gap is skipped while the last row's missing Code cell
                // reads as an empty string.
                var row = sheet.CreateRow(5 + i);
                for (var j = 0; j < rows[i].Length; j++)
                {
                    row.CreateCell(j).SetCellValue(rows[i][j]);
                }
            }
        }
        using var stream = new MemoryStream();
        workbook.Write(stream, true);
        stream.Position = 0;

        var parsed = ImportHelper.ParseXlsxFile(stream);

        Assert.Equal(new List<Dictionary<string, object>> { new() { ["Name"] = "MRI", ["Code"] = "M1" }, new() { ["Name"] = "CT", ["Code"] = "" } }, parsed);
    }
}
