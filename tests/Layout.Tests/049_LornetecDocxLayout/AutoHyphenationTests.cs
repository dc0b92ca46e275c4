/*
 * Builds a docx whose one-inch text column is too narrow for one long word, turns auto-hyphenation
 * on in the settings part, converts it and reads page 1's words with PdfPig. The break must give
 * more than one piece, and the first piece must end in "-". Joined without hyphens, the pieces
 * must give back the word. NoOtherInputs is also passed as the first converter argument by the
 * other layout tests.
 */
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

public class AutoHyphenationTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "docxlayout-hyph-" + Guid.NewGuid().ToString("N"));

    public AutoHyphenationTests() => System.IO.Directory.CreateDirectory(_folder);

    public void Dispose() => System.IO.Directory.Delete(_folder, recursive: true);

    [Fact]
    public void ConvertFileToPdf_WithAutoHyphenation_BreaksALongWordWithAHyphen()
    {
        const string word = "internationalization";
        string docx = Path.Combine(_folder, "hyphenated.docx");
        string pdf = Path.Combine(_folder, "hyphenated.pdf");
        WriteNarrowDocx(docx, word);

        new DocxLayoutDocxToPdfConverter(new NoOtherInputs(), new CustomTempFileFactory(new Directory(_folder)))
            .ConvertFileToPdf(docx, pdf);

        using var document = PdfDocument.Open(pdf);
        var pieces = document.GetPage(1).GetWords().Select(w => w.Text).ToList();
        // The word does not fit the 1-inch column: it is split at a pattern point, the head ending in a hyphen.
        Assert.True(pieces.Count > 1, string.Join(" | ", pieces));
        Assert.EndsWith("-", pieces[0]);
        // Removing every hyphen and joining the pieces must give exactly the word, so no letter is
        // lost or repeated at the break.
        Assert.Equal(word, string.Concat(pieces).Replace("-", string.Empty));
    }

    /// <summary>A Letter-high page whose text column is one inch wide, with auto-hyphenation on in the settings.</summary>
    private static void WriteNarrowDocx(string path, string text)
    {
        using var document = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document);
        var main = document.AddMainDocumentPart();
        // Page width 4320 twips is 3 inches. Less the 1440-twip left and right margins, that
        // leaves a 1440-twip (1 inch) column. The height of 15840 twips is 11 inches.
        main.Document = new Document(new Body(
            new Paragraph(new Run(new Text(text))),
            new SectionProperties(
                new PageSize { Width = 4320U, Height = 15840U },
                new PageMargin { Top = 1440, Right = 1440U, Bottom = 1440, Left = 1440U, Header = 720U, Footer = 720U })));
        // Only the settings part carries AutoHyphenation. The paragraph and run set nothing about
        // hyphenation.
        main.AddNewPart<DocumentSettingsPart>().Settings = new Settings(new AutoHyphenation());
    }

    /// <summary>
    /// Implements IDocxToPdfConverter with every member throwing InvalidOperationException that
    /// names the input path, so a test that reaches it fails with that path in its message.
    /// </summary>
    internal sealed class NoOtherInputs : IDocxToPdfConverter
    {
        public void Validate(string originalFilePath, string outputFilePath, string password, CancellationToken? cancellationToken = null) =>
            throw new InvalidOperationException("not a docx: " + originalFilePath);

        public void ConvertFileToPdf(string originalFilePath, string outputPdfFilePath, string password = "") =>
            throw new InvalidOperationException("not a docx: " + originalFilePath);

        public void ConvertFileToPdf(string originalFilePath, string outputPdfFilePath, RedlineSettings redlineSettings,
            bool showComments = true, int pagesCount = 0, CancellationToken? cancellationToken = null,
            PdfCommentDisplayHint commentDisplayHint = PdfCommentDisplayHint.Default) =>
            throw new InvalidOperationException("not a docx: " + originalFilePath);
    }
}
