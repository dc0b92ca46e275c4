/*
 * Tests WordTableStyleColour.Apply, which returns the names of table styles that pass its colour
 * checks, and the licence handling of AsposeDocxConverter. The style tests write a styles part
 * with BuildDocx, load that file in Aspose.Words, and pass both the loaded document and a path to
 * Apply. The missing-path test shows that Apply also reads the file at that path. The converter
 * tests wrap a WordsActivator over Policy and expect licence exceptions before any output file
 * exists or any cancellation is seen.
 */
using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Aspose.Words;
using Lornetec.Docx.Common;
using Lornetec.Docx.Common.Settings;
using Lornetec.ThirdParty.License;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Word.Tests;

public class AsposeWordsTests : IDisposable
{
    private readonly string dir = Path.Combine(Path.GetTempPath(), "aspose-words-tests-" + Guid.NewGuid().ToString("N"));

    public AsposeWordsTests() => Directory.CreateDirectory(this.dir);

    public void Dispose() => Directory.Delete(this.dir, true);

    /// <summary>
    /// Refuses every licence except Aspose.Words, which follows the constructor argument.
    /// </summary>
    private sealed class Policy : IThirdPartyLicenseAccessControl
    {
        private readonly bool words;

        public Policy(bool words) => this.words = words;

        public bool CanUseAsposeCellsLicense() => false;

        public bool CanUseAsposeSlidesLicense() => false;

        public bool CanUseAsposeWordsLicense() => this.words;

        public bool CanUseApryseLicense() => false;

        public bool CanUseTungstenLicense() => false;
    }

    private static AsposeDocxConverter Converter(bool allowWords) =>
        new(new WordsActivator(new LicenseRepository(new Policy(allowWords))));

    /// <summary>
    /// Builds a table style with a bold run, an optional basedOn link, an optional red colour and
    /// an optional firstRow conditional block.
    /// </summary>
    private static W.Style TableStyle(string id, string name, string? basedOn, bool colour, bool conditional)
    {
        var style = new W.Style(new W.StyleName { Val = name }) { Type = W.StyleValues.Table, StyleId = id };
        if (basedOn != null) style.AppendChild(new W.BasedOn { Val = basedOn });
        var rPr = new W.StyleRunProperties(new W.Bold());
        if (colour) rPr.AppendChild(new W.Color { Val = "FF0000" });
        style.AppendChild(rPr);
        if (conditional) style.AppendChild(new W.TableStyleProperties { Type = W.TableStyleOverrideValues.FirstRow });
        return style;
    }

    private string BuildDocx(params W.Style[] styles)
    {
        // Every call writes the same file name, so each test builds one document.
        string path = Path.Combine(this.dir, "styles.docx");
        using var doc = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document);
        var main = doc.AddMainDocumentPart();
        main.Document = new W.Document(new W.Body(new W.Paragraph(new W.Run(new W.Text("Body")))));
        main.AddNewPart<StyleDefinitionsPart>().Styles = new W.Styles(styles);
        return path;
    }

    [Fact]
    public void TableStyleColour_ClearsOnlyStylesWithConditionalFormattingAndNoColour()
    {
        string path = this.BuildDocx(
            TableStyle("PlainGrid", "Plain Grid,Grid Alias", null, colour: false, conditional: true),
            TableStyle("RedGrid", "Red Grid", null, colour: true, conditional: true),
            TableStyle("Flat", "Flat", null, colour: false, conditional: false));

        var doc = new global::Aspose.Words.Document(path);
        var applied = WordTableStyleColour.Apply(doc, path);

        // Only PlainGrid qualifies, because RedGrid sets a colour and Flat has no conditional
        // block. Its name "Plain Grid,Grid Alias" comes back as just "Plain Grid", the part before
        // the comma.
        Assert.Equal(new[] { "Plain Grid" }, applied);
    }

    [Fact]
    public void TableStyleColour_ColourAnywhereInBasedOnChainExcludesStyle()
    {
        string path = this.BuildDocx(
            TableStyle("Base", "Base", null, colour: true, conditional: false),
            TableStyle("Child", "Child", "Base", colour: false, conditional: true));

        var doc = new global::Aspose.Words.Document(path);

        // Child has no colour of its own and does have a conditional block, but its basedOn style
        // Base sets a colour, so it is excluded. Base has no conditional block, so it is excluded
        // too.
        Assert.Empty(WordTableStyleColour.Apply(doc, path));
    }

    [Fact]
    public void TableStyleColour_UnreadableFileGivesEmptyList()
    {
        string path = this.BuildDocx(TableStyle("PlainGrid", "Plain Grid", null, colour: false, conditional: true));
        var doc = new global::Aspose.Words.Document(path);

        // The loaded document does have a qualifying style, but the path points at a file that
        // does not exist. Apply returns an empty list instead of throwing.
        Assert.Empty(WordTableStyleColour.Apply(doc, Path.Combine(this.dir, "missing.docx")));
    }

    [Fact]
    public void CreateDocxFile_StopsAtMissingEmbeddedLicence()
    {
        var converter = Converter(allowWords: true);

        // The policy allows Aspose.Words, yet activation fails for lack of an embedded licence,
        // and no output file is created.
        Assert.Throws<LicenseException>(() => converter.CreateDocxFile(Path.Combine(this.dir, "out.docx"), "text", "Arial"));
        Assert.False(File.Exists(Path.Combine(this.dir, "out.docx")));
    }

    [Fact]
    public void ConvertFileToPdf_LicenceDenialIsNotWrapped()
    {
        string source = this.BuildDocx();
        var converter = Converter(allowWords: false);

        // Activation runs before the try block, so the denial is not turned into a PdfConversionException.
        Assert.Throws<LicenseAccessDeniedException>(() =>
            converter.ConvertFileToPdf(source, Path.Combine(this.dir, "out.pdf"), RedlineSettings.Default));
        // The denial happens before the PDF file is created.
        Assert.False(File.Exists(Path.Combine(this.dir, "out.pdf")));
    }

    [Fact]
    public void ConvertFileToDocx_LicenceDenialComesBeforeCancellation()
    {
        string source = this.BuildDocx();
        var converter = Converter(allowWords: false);

        // Activation runs first, so the policy's refusal wins over the cancelled token.
        Assert.Throws<LicenseAccessDeniedException>(() =>
            converter.ConvertFileToDocx(source, Path.Combine(this.dir, "out.docx"), cancellationToken: new System.Threading.CancellationToken(true)));
    }
}
