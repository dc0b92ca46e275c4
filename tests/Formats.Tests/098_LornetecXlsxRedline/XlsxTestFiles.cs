/*
 * Builds throwaway one-sheet xlsx files with the OpenXml SDK and reads single cells back from
 * them. Write lays the given rows out on one sheet named Data, with doubles as numbers and every
 * other value as inline text. ReadText and ReadRuns each reopen the file read-only, take the first
 * sheet the workbook lists and look up one cell by its A1-style reference.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Lornetec.Formats.Tests;

/// <summary>
/// Writes and reads small one-sheet workbooks with the OpenXml SDK for the Excel tests.
/// </summary>
internal static class XlsxTestFiles
{
    /// <summary>Rows of cell values; strings are written as inline strings, doubles as numbers.</summary>
    public static string Write(string directory, string name, params object[][] rows)
    {
        var path = Path.Combine(directory, name);
        using var document = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook);
        var workbookPart = document.AddWorkbookPart();
        workbookPart.Workbook = new Workbook();
        var sheetPart = workbookPart.AddNewPart<WorksheetPart>();
        var data = new SheetData();
        for (var r = 0; r < rows.Length; r++)
        {
            // Sheet rows are 1-based, so rows[0] becomes row 1.
            var row = new Row { RowIndex = (uint)r + 1 };
            for (var c = 0; c < rows[r].Length; c++)
            {
                // The column letter is 'A' plus the cell index, which gives single-letter columns
                // only: row index 1 with cell index 2 yields "C2".
                var reference = (char)('A' + c) + (r + 1).ToString();
                // Only a double is stored as a number; any other value, an int included, goes
                // through ToString as inline text, so 5 becomes the string "5".
                row.AppendChild(rows[r][c] switch
                {
                    double d => new Cell { CellReference = reference, CellValue = new CellValue(d) },
                    var v => new Cell
                    {
                        CellReference = reference,
                        DataType = CellValues.InlineString,
                        InlineString = new InlineString(new Text(v.ToString()!))
                    }
                });
            }

            data.AppendChild(row);
        }

        sheetPart.Worksheet = new Worksheet(data);
        // The Sheet entry finds its worksheet part through the part's relationship id.
        workbookPart.Workbook.AppendChild(new Sheets(new Sheet
        {
            Name = "Data", SheetId = 1, Id = workbookPart.GetIdOfPart(sheetPart)
        }));
        workbookPart.Workbook.Save();
        return path;
    }

    /// <summary>The text of a cell on the first sheet (inline, shared or plain value), or null when absent.</summary>
    public static string? ReadText(string path, string reference)
    {
        using var document = SpreadsheetDocument.Open(path, false);
        var workbookPart = document.WorkbookPart!;
        var sheet = workbookPart.Workbook.Descendants<Sheet>().First();
        var part = (WorksheetPart)workbookPart.GetPartById(sheet.Id!);
        var cell = part.Worksheet.Descendants<Cell>().FirstOrDefault(c => c.CellReference == reference);
        if (cell is null) return null;
        if (cell.DataType?.Value == CellValues.InlineString) return cell.InlineString!.InnerText;
        if (cell.DataType?.Value == CellValues.SharedString)
        {
            // A shared-string cell holds an index into the shared string table, so a stored value
            // of "2" reads the third item.
            return workbookPart.SharedStringTablePart!.SharedStringTable
                .Elements<SharedStringItem>().ElementAt(int.Parse(cell.CellValue!.Text)).InnerText;
        }

        // Any other cell gives its stored value text, so 2.5 written by Write reads back as "2.5",
        // and a cell without a value gives null.
        return cell.CellValue?.Text;
    }

    /// <summary>The runs of a rich-text cell as (text, struck through, underlined).</summary>
    public static List<(string Text, bool Strike, bool Underline)> ReadRuns(string path, string reference)
    {
        using var document = SpreadsheetDocument.Open(path, false);
        var workbookPart = document.WorkbookPart!;
        var sheet = workbookPart.Workbook.Descendants<Sheet>().First();
        var part = (WorksheetPart)workbookPart.GetPartById(sheet.Id!);
        // Unlike ReadText, a missing cell throws here because First is used rather than
        // FirstOrDefault.
        var cell = part.Worksheet.Descendants<Cell>().First(c => c.CellReference == reference);
        // Each run reports only whether Strike and Underline elements are present in its
        // properties, not their values, and a run with no properties counts as neither.
        return cell.Descendants<Run>()
            .Select(r => (r.Text!.Text, r.RunProperties?.GetFirstChild<Strike>() is not null,
                r.RunProperties?.GetFirstChild<Underline>() is not null))
            .ToList();
    }
}
