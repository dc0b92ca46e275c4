/*
 * Checks the layout-engine DOCX-to-PDF converter. A plain DOCX is laid out and written to PDF by
 * the converter itself, while a non-DOCX input or a DOCX given with a password is handed to the
 * fallback converter it wraps. The fallback is a recorder that notes each input path, so an empty
 * record shows the engine did the work. The PDF is then read back with PdfPig to check its page
 * count, text and page size. Each test instance works in its own scratch folder, and the
 * converter's temp file factory points at that same folder.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Common;
using Lornetec.Docx.Common.Settings;
using Lornetec.DocxLayoutWrapper;
using Lornetec.Utilities.NetStandard.Files;
using UglyToad.PdfPig;
using Xunit;
using Directory = Lornetec.Utilities.NetStandard.Files.Directory;

namespace Lornetec.Layout.Tests;

public class DocxLayoutDocxToPdfConverterTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "docxlayout-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// Directory is aliased to the Lornetec type in this file, so the System.IO one has to be named
    /// in full.
    /// </summary>
    public DocxLayoutDocxToPdfConverterTests() => System.IO.Directory.CreateDirectory(_folder);

    public void Dispose() => System.IO.Directory.Delete(_folder, recursive: true);

    [Fact]
    public void ConvertFileToPdf_LaysOutTheDocxAndWritesItsPagesAndText()
    {
        string docx = Path.Combine(_folder, "two-pages.docx");
        string pdf = Path.Combine(_folder, "two-pages.pdf");
        WriteDocx(docx, "Hello layout engine", "Second page text");
        var fallback = new RecordingConverter();

        CreateConverter(fallback).ConvertFileToPdf(docx, pdf);

        Assert.Empty(fallback.Calls);
        using var document = PdfDocument.Open(pdf);
        Assert.Equal(2, document.NumberOfPages);
        Assert.Contains("Hello", string.Join(" ", document.GetPage(1).GetWords().Select(w => w.Text)));
        Assert.Contains("Second", string.Join(" ", document.GetPage(2).GetWords().Select(w => w.Text)));
        // Letter pages, as the section declares.
        Assert.Equal(612, document.GetPage(1).Width, 0);
        Assert.Equal(792, document.GetPage(1).Height, 0);
    }

    [Fact]
    public void ConvertFileToPdf_HandsNonDocxInputToTheOtherConverter()
    {
        string input = Path.Combine(_folder, "notes.txt");
        File.WriteAllText(input, "plain text");
        var fallback = new RecordingConverter();

        CreateConverter(fallback).ConvertFileToPdf(input, Path.Combine(_folder, "notes.pdf"));

        Assert.Equal([input], fallback.Calls);
    }

    [Fact]
    public void ConvertFileToPdf_HandsPasswordProtectedDocxToTheOtherConverter()
    {
        string docx = Path.Combine(_folder, "protected.docx");
        WriteDocx(docx, "Secret");
        var fallback = new RecordingConverter();

        // The DOCX itself is written without protection, so the password argument "pw" alone sends
        // it to the fallback.
        CreateConverter(fallback).ConvertFileToPdf(docx, Path.Combine(_folder, "protected.pdf"), "pw");

        Assert.Equal([docx], fallback.Calls);
    }

    private DocxLayoutDocxToPdfConverter CreateConverter(IDocxToPdfConverter fallback) =>
        new(fallback, new CustomTempFileFactory(new Directory(_folder)));

    /// <summary>One paragraph per page: a page break separates the texts.</summary>
    private static void WriteDocx(string path, params string[] pages)
    {
        using var document = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document);
        var body = new Body();
        for (int i = 0; i < pages.Length; i++)
        {
            if (i > 0)
            {
                // The page break gets its own paragraph before each text after the first, so two
                // texts give three paragraphs.
                body.Append(new Paragraph(new Run(new Break { Type = BreakValues.Page })));
            }

            body.Append(new Paragraph(new Run(new Text(pages[i]))));
        }

        // Sizes are in twentieths of a point: 12240 by 15840 gives the 612 by 792 points checked
        // above, and 1440 gives one-inch margins.
        body.Append(new SectionProperties(
            new PageSize { Width = 12240U, Height = 15840U },
            new PageMargin { Top = 1440, Right = 1440U, Bottom = 1440, Left = 1440U, Header = 720U, Footer = 720U }));
        document.AddMainDocumentPart().Document = new Document(body);
    }

    private sealed class RecordingConverter : IDocxToPdfConverter
    {
        public List<string> Calls { get; } = [];

        /// <summary>
        /// Every member only records the input path, so any route into the fallback shows up in
        /// Calls.
        /// </summary>
        public void Validate(string originalFilePath, string outputFilePath, string password, CancellationToken? cancellationToken = null) =>
            Calls.Add(originalFilePath);

        public void ConvertFileToPdf(string originalFilePath, string outputPdfFilePath, string password = "") =>
            Calls.Add(originalFilePath);

        public void ConvertFileToPdf(string originalFilePath, string outputPdfFilePath, RedlineSettings redlineSettings,
            bool showComments = true, int pagesCount = 0, CancellationToken? cancellationToken = null,
            PdfCommentDisplayHint commentDisplayHint = PdfCommentDisplayHint.Default) =>
            Calls.Add(originalFilePath);
    }
}
