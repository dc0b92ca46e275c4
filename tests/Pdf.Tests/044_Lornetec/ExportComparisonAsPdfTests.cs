/*
 * Tests the side-by-side comparison export, the PDF merge and the bookmark, anchor and page-pair
 * helpers against small PDFs built in memory with PdfPig and read back with PdfPig. Each xUnit
 * test instance makes its own temporary directory in the constructor, and Dispose deletes it
 * recursively, so no two tests share output files. The static constructor makes sure the native
 * PDFium library is started before any test runs. MakePdf builds the inputs, PageTexts and
 * PageLayout read the outputs, and the cover-page generator writes into whatever working directory
 * the exporter passes to it.
 */
using System;
using System.IO;
using System.Linq;
using Lornetec.ExportComparisonAsPdf;
using Lornetec.PDF.Common.Exports;
using Lornetec.PDF.Compare.ScrollAlignment;
using Lornetec.Utilities.NetStandard.Files;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Tokens;
using UglyToad.PdfPig.Writer;
using Xunit;
using Directory = Lornetec.Utilities.NetStandard.Files.Directory;

namespace Lornetec.Pdf.Tests;

/// <summary>
/// The side-by-side export (PDFium) and the PDF merge (qpdf) on PDFs made with PdfPig, read back
/// with PdfPig.
/// </summary>
public class ExportComparisonAsPdfTests : IDisposable
{
    /// <summary>
    /// The aliased Lornetec Directory type, used where a string path is expected (Path.Combine,
    /// Directory.Delete), so it must convert to string; the "/" operator joins a file name onto it.
    /// </summary>
    private readonly Directory _workingDir;

    /// <summary>
    /// A static constructor runs once for the type, before the first instance, so every test finds
    /// the container already started.
    /// </summary>
    static ExportComparisonAsPdfTests() => PdfiumLibrary.Load();

    public ExportComparisonAsPdfTests()
    {
        // The "N" format gives 32 hex digits with no hyphens, so the name of each instance's
        // directory is unique.
        var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "export044-" + Guid.NewGuid().ToString("N"));
        System.IO.Directory.CreateDirectory(path);
        _workingDir = new Directory(path);
    }

    /// <summary>
    /// The recursive delete also removes what the exporter wrote there, such as cover.pdf and the
    /// merged output.
    /// </summary>
    public void Dispose() => System.IO.Directory.Delete(_workingDir, true);

    /// <summary>A PDF whose pages show the given texts, one text per page.</summary>
    private static byte[] MakePdf(params string[] pageTexts)
    {
        var builder = new PdfDocumentBuilder();
        // Helvetica is one of the standard 14 fonts, so nothing has to be embedded for PdfPig to
        // write and read back the text.
        var font = builder.AddStandard14Font(Standard14Font.Helvetica);
        foreach (var text in pageTexts)
        {
            var page = builder.AddPage(PageSize.A4);
            // PDF y grows upward, so (72, 720) on an A4 page is one inch from the left edge and
            // near the top; each string becomes a page of its own, so MakePdf("A1", "A2") gives
            // two pages.
            page.AddText(text, 12, new PdfPoint(72, 720), font);
        }
        return builder.Build();
    }

    private static string[] PageTexts(string pdfPath)
    {
        using var document = PdfDocument.Open(pdfPath);
        // A page with no text gives an empty string, which the export test uses to recognise its
        // blank padding page.
        return document.GetPages().Select(p => p.Text).ToArray();
    }

    /// <summary>The /PageLayout name of the PDF's catalog.</summary>
    private static string PageLayout(string pdfPath)
    {
        using var document = PdfDocument.Open(pdfPath);
        // The assert inside the helper fails the calling test when the catalog has no /PageLayout
        // or when that entry is not a name.
        Assert.True(document.Structure.Catalog.CatalogDictionary.TryGet(NameToken.Create("PageLayout"), out NameToken layout));
        // Data is the name without its leading slash, for example "TwoColumnLeft".
        return layout.Data;
    }

    /// <summary>Writes a one-page "Cover" PDF into the working directory.</summary>
    private sealed class PdfPigCoverPage : ICoverPageGenerator
    {
        public string GenerateCoverPage(FileName leftDocName, FileName rightDocName, Directory? workingDir = null)
        {
            // This relies on the exporter always passing its working directory.
            var path = System.IO.Path.Combine(workingDir!, "cover.pdf");
            // Both document names go onto the cover page, and the cover test only checks that the
            // text starts with "Cover".
            File.WriteAllBytes(path, MakePdf($"Cover {leftDocName} {rightDocName}"));
            return path;
        }
    }

    [Fact]
    public void MergeDocumentsAppendsAllPagesInOrder()
    {
        // Joining a name onto the directory and casting to string gives a plain path; the strings
        // then convert to FilePath in the array passed to MergeDocuments.
        var first = (string)(_workingDir / "first.pdf");
        var second = (string)(_workingDir / "second.pdf");
        File.WriteAllBytes(first, MakePdf("A1", "A2"));
        File.WriteAllBytes(second, MakePdf("B1"));

        var merged = new MergePdfService(null).MergeDocuments(
            new FilePath[] { first, second }, FileName.Create("merged", FileExtension.Pdf), _workingDir);

        // The expected order shows pages appended file by file, each file's pages kept in their
        // own order.
        Assert.Equal(new[] { "A1", "A2", "B1" }, PageTexts(merged));
    }

    // The export sets the two-column page layout through FPDF_SetCatalogEntry, an export of the
    // product's own PDFium build (the stand-in in stubs/PDFium).
    [Fact]
    public void ExportInterleavesPairedPagesAndPadsAMissingSideWithABlankPage()
    {
        var generator = new SideBySideExportGenerator(new PdfPigCoverPage(), null);

        // Pair (0, 0) puts left page 0 beside right page 0; pair (1, null) has no right page, so
        // the exporter pads that side with a blank page.
        var exported = generator.GenerateFileAndReturnPath(
            FileName.Create("old", FileExtension.Pdf), FileName.Create("new", FileExtension.Pdf),
            MakePdf("Left1", "Left2"), MakePdf("Right1"),
            new[] { new PdfPagePair(0, 0), new PdfPagePair(1, null) },
            includeFirstPage: false, _workingDir);

        // Without the cover page: left 1, right 1, left 2, then a blank page for the missing right.
        Assert.Equal(new[] { "Left1", "Right1", "Left2", "" }, PageTexts(exported));
        // With no cover page, page 1 (Left1) is odd, and TwoColumnLeft places odd pages in the
        // left column, so each pair appears side by side.
        Assert.Equal("TwoColumnLeft", PageLayout(exported));
    }

    [Fact]
    public void ExportKeepsTheCoverPageFirstWhenAskedFor()
    {
        var generator = new SideBySideExportGenerator(new PdfPigCoverPage(), null);

        var exported = generator.GenerateFileAndReturnPath(
            FileName.Create("old", FileExtension.Pdf), FileName.Create("new", FileExtension.Pdf),
            MakePdf("Left1"), MakePdf("Right1"),
            new[] { new PdfPagePair(0, 0) },
            includeFirstPage: true, _workingDir);

        var texts = PageTexts(exported);
        // Three pages: the cover plus the two pages of the single pair.
        Assert.Equal(3, texts.Length);
        Assert.StartsWith("Cover", texts[0]);
        Assert.Equal(new[] { "Left1", "Right1" }, texts.Skip(1));
        // With the cover, TwoColumnRight puts odd page 1 (the cover) alone in the right column,
        // then pages 2 and 3 (Left1, Right1) side by side.
        Assert.Equal("TwoColumnRight", PageLayout(exported));
    }

    [Fact]
    public void BookmarksNameEachChangeAndCropLongText()
    {
        var pdf = (string)(_workingDir / "pages.pdf");
        File.WriteAllBytes(pdf, MakePdf("P1", "P2"));
        var anchors = new[]
        {
            new ChangeAnchor(0, 0, 100, ExportHighlightKind.Delete, "gone"),
            new ChangeAnchor(1, 1, 200, ExportHighlightKind.Insert, "a rather long inserted sentence"),
        };

        // AddBookmarks returns a disposable stream; its bytes are reopened with PdfPig to read the
        // outline.
        using var output = PdfChangeAnnotator.AddBookmarks(pdf, anchors);

        using var document = PdfDocument.Open(output.ToArray());
        Assert.True(document.TryGetBookmarks(out var bookmarks));
        var titles = bookmarks.GetNodes().Select(n => n.Title).ToArray();
        Assert.Equal(2, titles.Length);
        Assert.StartsWith("Del: ", titles[0]);
        Assert.Contains("gone", titles[0]);
        // Text over 20 characters is cut to 17 and "..." added.
        Assert.StartsWith("Ins: ", titles[1]);
        // Trace: "a rather long inserted sentence" has 31 characters, so its first 17, "a rather
        // long ins", are kept and "..." is appended.
        Assert.Contains("a rather long ins...", titles[1]);
    }

    [Fact]
    public void MergedAnchorsFollowThePagePairsAfterTheCoverPage()
    {
        var left = new[] { new ChangeAnchor(0, 1, 50, ExportHighlightKind.Delete, "x") };
        var right = new[] { new ChangeAnchor(1, 0, 10, ExportHighlightKind.Insert, "y") };
        var pairs = new[] { new PdfPagePair(0, 0), new PdfPagePair(1, null) };

        // Left anchor: change 0 on left page 1, which is in pair 1. Right anchor: change 1 on
        // right page 0, which is in pair 0. The cover page shifts every output page index by one.
        var merged = ChangeAnchorMerger.Merge(left, right, pairs, includeCoverPage: true).ToList();

        // Cover page 0; pair 0 on pages 1 and 2; pair 1 on pages 3 and 4.
        Assert.Equal(new[] { (1, 2), (0, 3) }, merged.Select(a => (a.ChangeIndex, a.PageIndex)));
    }

    [Fact]
    public void PagePairsFollowTheAlignmentAndLeaveAnExtraLeftPageUnpaired()
    {
        // Three 800-point left pages against two right ones; the last left page aligns back onto
        // the second right page.
        var map = new ScrollMap(2400, 1600,
            new double[] { 0, 800, 1600, 2400 }, new double[] { 0, 800, 1600 },
            new double[0][], new double[0][],
            new[] { new double[] { 0, 0 }, new double[] { 850, 850 }, new double[] { 1650, 1500 } });

        // Trace: left 850 falls on left page 1 and maps to right 850 on right page 1, giving (1,
        // 1); left 1650 falls on left page 2 but maps to right 1500, still on right page 1, so the
        // test expects (2, null).
        var pairs = PagePairGenerator.GeneratePagePairList(map);

        Assert.Equal(new[] { new PdfPagePair(0, 0), new PdfPagePair(1, 1), new PdfPagePair(2, null) }, pairs);
    }
}
