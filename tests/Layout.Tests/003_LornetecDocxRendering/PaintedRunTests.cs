/*
 * Converts a two-run docx to PDF with the DocxLayout converter, then reads the painted letters
 * back with PdfPig. It checks that the last glyph of the first run ends where the red "X" of the
 * second run begins, within 0.5 PDF units. Each test instance creates its own temp folder in the
 * constructor and deletes it in Dispose, and the converter's temp files also go there.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.DocxLayoutWrapper;
using Lornetec.Utilities.NetStandard.Files;
using UglyToad.PdfPig;
using Xunit;
using Directory = Lornetec.Utilities.NetStandard.Files.Directory;

namespace Lornetec.Layout.Tests;

public class PaintedRunTests : IDisposable
{
    /// <summary>
    /// The GUID suffix keeps the folders of parallel or repeated runs apart, so Dispose deletes
    /// only this instance's files.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "docxrendering-run-" + Guid.NewGuid().ToString("N"));

    public PaintedRunTests() => System.IO.Directory.CreateDirectory(_folder);

    public void Dispose() => System.IO.Directory.Delete(_folder, recursive: true);

    [Fact]
    public void ConvertFileToPdf_TwoRuns_FirstRunsGlyphsEndWhereTheSecondRunStarts()
    {
        string docx = Path.Combine(_folder, "runs.docx");
        string pdf = Path.Combine(_folder, "runs.pdf");
        using (var document = WordprocessingDocument.Create(docx, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
        {
            document.AddMainDocumentPart().Document = new Document(new Body(
                new Paragraph(
                    new Run(new RunProperties(new FontSize { Val = "21" }), new Text("The quick brown fox jumps over the lazy dog")),
                    new Run(new RunProperties(new FontSize { Val = "21" }, new Color { Val = "FF0000" }), new Text("X")))));
        }

        // NoOtherInputs throws on every call, so no PDF can come from that first argument.
        new DocxLayoutDocxToPdfConverter(new AutoHyphenationTests.NoOtherInputs(), new CustomTempFileFactory(new Directory(_folder)))
            .ConvertFileToPdf(docx, pdf);

        using var output = PdfDocument.Open(pdf);
        var letters = output.GetPage(1).Letters;
        // The match is case-sensitive, so the lowercase x of "fox" stays in the first run. Last
        // then picks the run's final glyph, the "g" of "dog".
        var last = letters.TakeWhile(l => l.Value != "X").Last();
        // The painter draws with the font the layout measured with, so the first run does not run into the second.
        Assert.Equal(letters.Single(l => l.Value == "X").StartBaseLine.X, last.EndBaseLine.X, 0.5);
    }
}
