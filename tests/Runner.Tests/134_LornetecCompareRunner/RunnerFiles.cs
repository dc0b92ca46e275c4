using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using X = DocumentFormat.OpenXml.Spreadsheet;

namespace Lornetec.Runner.Tests;

/// <summary>
/// Writes the input files the runner tests send (the .docx through the Word tests' writer) and reads their results.
/// </summary>
internal static class RunnerFiles
{
    public static string Docx(string folder, string name, params string[] paragraphs) =>
        Lornetec.Word.Tests.ComparableDocx.Write(folder, name, paragraphs);

    /// <summary>Inserted and deleted text of a revision document.</summary>
    public static (string inserted, string deleted) Revisions(string path)
    {
        using var doc = WordprocessingDocument.Open(path, false);
        var body = doc.MainDocumentPart!.Document.Body!;
        var inserted = string.Concat(body.Descendants<InsertedRun>().SelectMany(r => r.Descendants<Text>()).Select(t => t.Text));
        var deleted = string.Concat(body.Descendants<DeletedRun>().SelectMany(r => r.Descendants<DeletedText>()).Select(t => t.Text));
        return (inserted, deleted);
    }

    /// <summary>A one-sheet workbook; each row's cells are written as inline strings.</summary>
    public static string Xlsx(string folder, string name, params string[][] rows)
    {
        var path = Path.Combine(folder, name);
        using var document = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook);
        var workbookPart = document.AddWorkbookPart();
        workbookPart.Workbook = new X.Workbook();
        var sheetPart = workbookPart.AddNewPart<WorksheetPart>();
        var data = new X.SheetData();
        for (var r = 0; r < rows.Length; r++)
        {
            var row = new X.Row { RowIndex = (uint)r + 1 };
            for (var c = 0; c < rows[r].Length; c++)
            {
                row.AppendChild(new X.Cell
                {
                    CellReference = (char)('A' + c) + (r + 1).ToString(),
                    DataType = X.CellValues.InlineString,
                    InlineString = new X.InlineString(new X.Text(rows[r][c])),
                });
            }

            data.AppendChild(row);
        }

        sheetPart.Worksheet = new X.Worksheet(data);
        workbookPart.Workbook.AppendChild(new X.Sheets(new X.Sheet { Name = "Data", SheetId = 1, Id = workbookPart.GetIdOfPart(sheetPart) }));
        workbookPart.Workbook.Save();
        return path;
    }

    /// <summary>All text of a PDF's pages.</summary>
    public static string PdfText(string path)
    {
        using var pdf = UglyToad.PdfPig.PdfDocument.Open(path);
        return string.Join("\n", pdf.GetPages().Select(p => p.Text));
    }

    /// <summary>The body text of a .docx (inserted and kept text, not deleted text).</summary>
    public static string BodyText(string path)
    {
        using var doc = WordprocessingDocument.Open(path, false);
        return doc.MainDocumentPart!.Document.Body!.InnerText;
    }

    /// <summary>The body text when the file is a .docx; empty otherwise.</summary>
    public static string TryBodyText(string path)
    {
        try { return BodyText(path); }
        catch (Exception) { return string.Empty; }
    }
}
