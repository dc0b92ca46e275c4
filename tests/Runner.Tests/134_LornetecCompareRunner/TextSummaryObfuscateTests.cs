using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.CompareRunner.Messages;
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard.Files;
using Xunit;

namespace Lornetec.Runner.Tests;

/// <summary>
/// The jobs that rest on 094's embedded data: a .txt turned into .docx and PDF (the blank .docx's parts), the summary
/// page of a comparison (the summary page template) and the file obfuscator (the black pictures).
/// </summary>
[Collection(RunnerCollection.Name)]
public sealed class TextSummaryObfuscateTests(RunnerHarness runner)
{
    /// <summary>
    /// Writes the content under the given name in the harness's folder, replacing any file already
    /// there, and returns the full path for Convert to use as the original file.
    /// </summary>
    private string Text(string name, string content)
    {
        var path = runner.PathOf(name);
        File.WriteAllText(path, content);
        return path;
    }

    /// <summary>
    /// Each call gets its own context from RunnerHarness.NewContext; the caller reads the converted
    /// file's path from the response's OutputFilePath.
    /// </summary>
    private ConversionResponse Convert(string path, FileExtension target) =>
        runner.Run<ConversionResponse>(new ConversionRequest(RunnerHarness.NewContext())
        {
            OriginalFilePath = new FilePath(path),
            TargetExtension = target,
        });

    [Fact]
    public void TextFileConvertsToADocxWithOneParagraphPerLine()
    {
        // The "\n" should split the text into two paragraphs, and the tab in the second line
        // should become a tab element rather than a literal character.
        var docx = Convert(Text("notes.txt", "First line of the notes.\nSecond\tline."), FileExtension.Docx);

        using var doc = WordprocessingDocument.Open(docx.OutputFilePath, false);
        var paragraphs = doc.MainDocumentPart!.Document.Body!.Elements<Paragraph>().ToArray();
        // InnerText does not render the tab element, so "Second\tline." reads back as
        // "Secondline."; the next line confirms that exactly one TabChar took its place.
        Assert.Equal(["First line of the notes.", "Secondline."], paragraphs.Select(p => p.InnerText));
        Assert.Single(paragraphs[1].Descendants<TabChar>());
        // Single fails if the first paragraph carries no RunFonts or more than one, so the font is
        // checked on a single run properties element.
        Assert.Equal("Calibri", paragraphs[0].Descendants<RunFonts>().Single().Ascii?.Value);
    }

    [Fact]
    public void TextFileConvertsToAPdfHoldingItsText()
    {
        // Uses "\r\n" endings; each line is checked on its own, so the test does not depend on how
        // the extracted PDF text joins the two lines.
        var pdf = Convert(Text("memo.txt", "The meeting moves to Thursday.\r\nPlease bring the minutes."), FileExtension.Pdf);

        var text = RunnerFiles.PdfText(pdf.OutputFilePath);
        Assert.Contains("The meeting moves to Thursday.", text);
        Assert.Contains("Please bring the minutes.", text);
    }

    [Fact]
    public void SummaryPageNamesBothDocumentsCountsTheChangedWordsAndStylesTheMarkup()
    {
        // "thirty" becomes "sixty calendar", which is two inserted words; the count of 2 is pinned
        // further down.
        var revision = RedlineTests.Compare(runner, "Payment is due within thirty days.", "Payment is due within sixty calendar days.");
        // The display names are what the page prints for each side; they need not match the files
        // that were actually compared.
        var summary = runner.Run<DocxComparisonSummaryStatsResponse>(new DocxComparisonSummaryStatsRequest(RunnerHarness.NewContext())
        {
            DocxRevisionFile = revision,
            LeftFileDisplayName = FileName.Parse("terms-v1.docx"),
            RightFileDisplayName = FileName.Parse("terms-v2.docx"),
        }).SummaryStatistics;

        var page = runner.Run<DocxComparisonSummaryPageResponse>(new DocxComparisonSummaryPageRequest(RunnerHarness.NewContext())
        {
            Summary = summary,
            RedlineSettings = RedlineSettings.Default,
        }).ResultFilePath;

        using var doc = WordprocessingDocument.Open(page, false);
        // Label and value runs in one paragraph join with no space in InnerText, which is why the
        // expected strings read like "Original fileterms-v1.docx".
        var lines = doc.MainDocumentPart!.Document.Body!.Elements<Paragraph>().Select(p => p.InnerText).ToArray();
        Assert.Contains("Comparison summary", lines);
        Assert.Contains("Original fileterms-v1.docx", lines);
        Assert.Contains("Modified fileterms-v2.docx", lines);
        // The expected text is built from the statistics themselves, so these two checks follow
        // whatever counts the stats step produced.
        Assert.Contains($"Words inserted{summary.WordChanges.Inserted}", lines);
        Assert.Contains($"Words deleted{summary.WordChanges.Deleted}", lines);
        Assert.Equal(2, summary.WordChanges.Inserted);
        Assert.Contains("Insertions", lines);

        // the four markup styles take the redline settings: insertions underlined, deletions struck through
        var styles = doc.MainDocumentPart.StyleDefinitionsPart!.Styles!.Elements<Style>().ToDictionary(s => s.StyleId!.Value!);
        // Insertions take a single underline and moves-to a double one; the two strike checks
        // below only require the element to be present.
        Assert.Equal(UnderlineValues.Single, styles["InsertionStyle"].StyleRunProperties!.Underline!.Val!.Value);
        Assert.NotNull(styles["DeletionStyle"].StyleRunProperties!.Strike);
        Assert.Equal(UnderlineValues.Double, styles["MoveToStyle"].StyleRunProperties!.Underline!.Val!.Value);
        Assert.NotNull(styles["MoveFromStyle"].StyleRunProperties!.DoubleStrike);
    }

    [Fact]
    public void ObfuscatedDocumentsHaveTheirPictureReplacedByABlackOne()
    {
        // Both sides hold the same picture and text that contains "logo", so the last check can
        // show the text was changed as well.
        var left = PictureDocx("left-picture.docx", "The logo stands above the letter.");
        var right = PictureDocx("right-picture.docx", "The logo stands below the letter.");

        var obfuscated = runner.Run<ObfuscateDocxResponse>(new ObfuscateDocxRequest(RunnerHarness.NewContext())
        {
            OriginalFilePath = new FilePath(left),
            ModifiedFilePath = new FilePath(right),
        });

        foreach (var path in new[] { obfuscated.OriginalFilePath, obfuscated.ModifiedFilePath })
        {
            using var doc = WordprocessingDocument.Open(path, false);
            // Single fails if the image was added alongside the original, so the picture must be
            // replaced within its one image part.
            var image = doc.MainDocumentPart!.ImageParts.Single();
            using var stream = image.GetStream();
            var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            Assert.Equal(BlackPng(), bytes.ToArray());
            // Only element text is read here; the "Logo" and "logo.png" names sit in attributes
            // and do not count.
            Assert.DoesNotContain("logo", doc.MainDocumentPart.Document.Body!.InnerText);
        }
    }

    /// <summary>The 1x1 black PNG the obfuscator puts in.</summary>
    private static byte[] BlackPng()
    {
        using var resource = typeof(Lornetec.Docx.Processor.Obfuscator).Assembly
            .GetManifestResourceStream("Lornetec.Docx.Processor.Resources.Images.black.png")!;
        var bytes = new MemoryStream();
        resource.CopyTo(bytes);
        var png = bytes.ToArray();
        // Confirms the resource begins with the PNG file signature before it is used as the
        // expected bytes.
        Assert.Equal(0x89, png[0]);
        Assert.Equal("PNG", System.Text.Encoding.ASCII.GetString(png, 1, 3));
        return png;
    }

    /// <summary>A .docx with one paragraph of text and one inline picture (a 2x2 red PNG).</summary>
    private string PictureDocx(string name, string text)
    {
        var path = runner.PathOf(name);
        using var doc = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document);
        var main = doc.AddMainDocumentPart();
        // The image part is added first so that its relationship id exists for the blip's r:embed
        // in the drawing XML.
        var image = main.AddImagePart(ImagePartType.Png);
        using (var data = new MemoryStream(RedPng))
        {
            // FeedData copies the bytes into the part; the memory stream is disposed once the copy
            // is done.
            image.FeedData(data);
        }

        // The extent of 190500 EMU, at 9525 EMU per pixel, makes the picture 20 pixels square.
        var drawing = new Drawing(
            $"""
            <w:drawing xmlns:w="http://schemas.openxmlformats.org/wordprocessingml/2006/main"
                       xmlns:wp="http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing"
                       xmlns:a="http://schemas.openxmlformats.org/drawingml/2006/main"
                       xmlns:pic="http://schemas.openxmlformats.org/drawingml/2006/picture"
                       xmlns:r="http://schemas.openxmlformats.org/officeDocument/2006/relationships">
              <wp:inline><wp:extent cx="190500" cy="190500"/><wp:docPr id="1" name="Logo"/>
                <a:graphic><a:graphicData uri="http://schemas.openxmlformats.org/drawingml/2006/picture">
                  <pic:pic>
                    <pic:nvPicPr><pic:cNvPr id="1" name="logo.png"/><pic:cNvPicPr/></pic:nvPicPr>
                    <pic:blipFill><a:blip r:embed="{main.GetIdOfPart(image)}"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill>
                    <pic:spPr><a:xfrm><a:off x="0" y="0"/><a:ext cx="190500" cy="190500"/></a:xfrm><a:prstGeom prst="rect"/></pic:spPr>
                  </pic:pic>
                </a:graphicData></a:graphic>
              </wp:inline>
            </w:drawing>
            """);
        // The picture paragraph comes first and the text second.
        main.Document = new Document(new Body(
            new Paragraph(new Run(drawing)),
            new Paragraph(new Run(new Text(text)))));
        return path;
    }

    /// <summary>
    /// Decoded once when the class is initialised and fed into every document that PictureDocx
    /// builds.
    /// </summary>
    private static readonly byte[] RedPng = System.Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAEElEQVR42mP4z8AARAwQCgAf7gP9Y167WwAAAABJRU5ErkJggg==");
}
