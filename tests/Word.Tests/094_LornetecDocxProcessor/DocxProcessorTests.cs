/*
 * Tests the DocxProcessor features: accepting tracked revisions into a new document, comparison
 * summary statistics, heading detection, and page-limited previews. BuildDocx turns Open XML SDK
 * elements into package bytes, and the tests open those bytes with DocxDocument or pass them
 * through temp files. Results are checked on the XML through XNames.
 */
using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Format;
using Lornetec.Docx.Processor;
using Lornetec.Docx.Processor.HeadingDetection;
using Lornetec.Docx.Processor.SummaryStatistics;
using Lornetec.Utilities.NetStandard.Files;
using Xunit;
using XNames = Lornetec.Docx.Schema.XNames;

namespace Lornetec.Word.Tests;

public class DocxProcessorTests
{
    /// <summary>
    /// The inner using closes the package before ToArray, so the bytes hold the finished package.
    /// </summary>
    private static byte[] BuildDocx(params OpenXmlElement[] bodyContent)
    {
        using var stream = new MemoryStream();
        using (var doc = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document))
        {
            var main = doc.AddMainDocumentPart();
            main.Document = new Document(new Body(bodyContent));
        }

        return stream.ToArray();
    }

    /// <summary>
    /// One plain run, a two-word insertion "added words" and a one-word deletion "gone"; the
    /// summary test's counts of 2 and 1 come from these.
    /// </summary>
    private static Paragraph RevisedParagraph() =>
        new(
            new Run(new Text("keep ") { Space = SpaceProcessingModeValues.Preserve }),
            new InsertedRun(new Run(new Text("added words"))) { Id = "1", Author = "a" },
            new DeletedRun(new Run(new DeletedText("gone"))) { Id = "2", Author = "a" });

    /// <summary>
    /// An inserted cell carries a w:cellIns mark in its cell properties, which are prepended so
    /// they come before the paragraph.
    /// </summary>
    private static TableCell Cell(string text, bool inserted)
    {
        var cell = new TableCell(new Paragraph(new Run(new Text(text))));
        if (inserted)
            cell.PrependChild(new TableCellProperties(new CellInsertion { Id = "3", Author = "a" }));
        return cell;
    }

    private static Paragraph Plain(string text) => new(new Run(new Text(text)));

    private static Paragraph Bold(string text) => new(new Run(new RunProperties(new DocumentFormat.OpenXml.Wordprocessing.Bold()), new Text(text)));

    [Fact]
    public void AcceptRevisionsKeepsInsertionsAndDropsDeletions()
    {
        // Opened read-only; AcceptRevisions returns a separate document, which the last assert
        // checks by finding the insertion still in the source.
        using var source = DocxDocument.Open(BuildDocx(RevisedParagraph()), isEditable: false);

        using var accepted = InPlaceRevisionAcceptor.AcceptRevisions(source, preserveAcceptedComments: false);

        var root = accepted.MainDocxPart.XRoot!;
        // Accepting keeps the inserted text and drops the deleted text, so "keep " plus "added
        // words" is all that remains.
        Assert.Equal("keep added words", string.Concat(root.Descendants(XNames.W.t).Select(t => t.Value)));
        Assert.Empty(root.Descendants(XNames.W.ins));
        Assert.Empty(root.Descendants(XNames.W.del));
        Assert.Empty(root.Descendants(XNames.W.delText));
        // The source document is left as it was.
        Assert.Single(source.MainDocxPart.XRoot!.Descendants(XNames.W.ins));
    }

    [Fact]
    public void AcceptRevisionsRemovesDeletedTableRows()
    {
        // The row's own properties mark the whole row as deleted, and its only text is a deleted
        // run as well.
        var deletedRow = new TableRow(
            new TableRowProperties(new Deleted { Id = "5", Author = "a" }),
            new TableCell(new Paragraph(new DeletedRun(new Run(new DeletedText("old row"))) { Id = "6", Author = "a" })));
        var keptRow = new TableRow(new TableCell(new Paragraph(new Run(new Text("row")))));
        using var source = DocxDocument.Open(BuildDocx(new Table(deletedRow, keptRow), Plain("after")), isEditable: false);

        using var accepted = InPlaceRevisionAcceptor.AcceptRevisions(source, preserveAcceptedComments: false);

        var rows = accepted.MainDocxPart.XRoot!.Descendants(XNames.W.tr).ToList();
        // Only the kept row survives; the deleted row is removed as a whole, not left empty.
        Assert.Single(rows);
        Assert.Equal("row", string.Concat(rows[0].Descendants(XNames.W.t).Select(t => t.Value)));
    }

    [Fact]
    public void AcceptRevisionsKeepsTheContentControlOfAMergedParagraph()
    {
        // The deleted mark on this paragraph means accepting joins it to the next paragraph "b".
        // The content control wrapped around it, inside a customXml block, must survive that join.
        var deletedMark = new Paragraph(
            new DocumentFormat.OpenXml.Wordprocessing.ParagraphProperties(
                new ParagraphMarkRunProperties(new Deleted { Id = "7", Author = "a" })),
            new Run(new Text("a")));
        var control = new SdtBlock(new SdtProperties(new SdtAlias { Val = "cc" }), new SdtContentBlock(deletedMark));
        using var source = DocxDocument.Open(
            BuildDocx(new CustomXmlBlock(control) { Element = "x" }, Plain("b")), isEditable: false);

        using var accepted = InPlaceRevisionAcceptor.AcceptRevisions(source, preserveAcceptedComments: false);

        var sdt = Assert.Single(accepted.MainDocxPart.XRoot!.Descendants(XNames.W.sdt));
        // The control still holds only "a", so the merge did not pull "b" into it.
        Assert.Equal("a", string.Concat(sdt.Descendants(XNames.W.t).Select(t => t.Value)));
    }

    [Fact]
    public void SummaryCountsWordsAndWhollyInsertedTables()
    {
        // Every cell of the first table is inserted, so it counts as one inserted table; the
        // second has no marks and counts as no change.
        var insertedTable = new Table(new TableRow(Cell("x", inserted: true), Cell("y", inserted: true)));
        var unchangedTable = new Table(new TableRow(Cell("z", inserted: false)));
        // Generate reads from a file path, so the package goes to a uniquely named temp file that
        // the finally block deletes.
        var path = Path.Combine(Path.GetTempPath(), $"summary-{Guid.NewGuid():N}.docx");
        File.WriteAllBytes(path, BuildDocx(RevisedParagraph(), insertedTable, unchangedTable));
        try
        {
            var summary = ComparisonSummaryStatisticsGenerator.Generate(
                new FilePath(path), new FileName("left.docx"), new FileName("right.docx"));

            Assert.Equal(2, summary.WordChanges.Inserted);
            Assert.Equal(1, summary.WordChanges.Deleted);
            // The two inserted cells count once, as one wholly inserted table, not as two changes.
            Assert.Equal(1, summary.TableChanges.Inserted);
            Assert.Equal(0, summary.TableChanges.Deleted);
            Assert.Equal(0, summary.TableChanges.Modified);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void ShortBoldParagraphBeforeBodyTextIsAHeading()
    {
        // The long sentence makes body text dominate, so the short bold paragraphs placed before
        // it stand out as headings.
        var body = "This is ordinary body text that goes on for a while so that it dominates the document.";
        using var document = DocxDocument.Open(
            BuildDocx(Bold("Introduction"), Plain(body), Plain(body), Bold("Results"), Plain(body), Plain(body)),
            isEditable: false);

        var headings = HeadingDetector.FindHeadingParagraphs(document)
            .Select(p => string.Concat(p.Descendants(XNames.W.t).Select(t => t.Value)))
            .ToList();

        Assert.Equal(new[] { "Introduction", "Results" }, headings);
    }

    [Fact]
    public void EmptyDocumentHasNoHeadings()
    {
        using var document = DocxDocument.Open(BuildDocx(), isEditable: false);

        Assert.Empty(HeadingDetector.FindHeadingParagraphs(document));
    }

    /// <summary>
    /// The paragraph has no text of its own. Its Article style points to numbering instance 1, then
    /// abstract numbering 0, then level 0 with text "Article %1", so the heading text comes only
    /// from auto-numbering.
    /// </summary>
    [Fact]
    public void EmptyAutoNumberedHeadingIsAHeading()
    {
        using var stream = new MemoryStream();
        using (var doc = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document))
        {
            var main = doc.AddMainDocumentPart();
            main.Document = new Document(new Body(
                new Paragraph(new DocumentFormat.OpenXml.Wordprocessing.ParagraphProperties(new ParagraphStyleId { Val = "Article" }))));
            main.AddNewPart<NumberingDefinitionsPart>().Numbering = new Numbering(
                new AbstractNum(new Level(new LevelText { Val = "Article %1" }) { LevelIndex = 0 }) { AbstractNumberId = 0 },
                new NumberingInstance(new AbstractNumId { Val = 0 }) { NumberID = 1 });
            main.AddNewPart<StyleDefinitionsPart>().Styles = new Styles(
                new Style(new StyleParagraphProperties(new NumberingProperties(new NumberingId { Val = 1 })))
                    { Type = StyleValues.Paragraph, StyleId = "Article" });
        }

        using var document = DocxDocument.Open(stream.ToArray(), isEditable: false);

        Assert.Single(HeadingDetector.FindHeadingParagraphs(document));
    }

    [Fact]
    public void PreviewKeepsADocumentWithFewerPagesThanAsked()
    {
        // The one rendered page break splits the text into two pages while three are asked for, so
        // everything, including the last paragraph, must remain.
        var text = PreviewText(3,
            Plain("first page"),
            new Paragraph(new Run(new LastRenderedPageBreak(), new Text("second page"))),
            Plain("still second page"),
            new SectionProperties());

        Assert.Contains("still second page", text);
    }

    [Fact]
    public void PreviewCountsTableRowsTowardsThePages()
    {
        // Eighty rows fill more than the one page asked for; the preview keeps the whole table,
        // through "row 79", and drops what follows it.
        var rows = Enumerable.Range(0, 80).Select(i => new TableRow(Cell($"row {i}", inserted: false)));

        var text = PreviewText(1, new Table(rows), Plain("after the table"), new SectionProperties());

        Assert.Contains("row 79", text);
        Assert.DoesNotContain("after the table", text);
    }

    [Fact]
    public void PreviewMeasuresPagesByTheSectionsPageHeight()
    {
        var landscape = new SectionProperties(new PageSize { Width = 15840, Height = 12240, Orient = PageOrientationValues.Landscape });
        // The cast makes the sequence one of OpenXmlElement, so Append can add the section
        // properties at the end.
        var paragraphs = Enumerable.Range(0, 60).Select(i => (OpenXmlElement)Plain($"line {i}"));

        Assert.DoesNotContain("line 59", PreviewText(1, paragraphs.Append(landscape).ToArray()));
    }

    /// <summary>The body text of the preview of a document holding <paramref name="body"/>.</summary>
    static string PreviewText(int pageCount, params OpenXmlElement[] body)
    {
        // Distinct GUID-named files keep parallel tests apart; both are deleted in the finally
        // block even when generation throws.
        var input = Path.Combine(Path.GetTempPath(), $"preview-in-{Guid.NewGuid():N}.docx");
        var output = Path.Combine(Path.GetTempPath(), $"preview-out-{Guid.NewGuid():N}.docx");
        File.WriteAllBytes(input, BuildDocx(body));
        try
        {
            PreviewDocumentGenerator.GeneratePreview(input, output, pageCount);

            using var preview = WordprocessingDocument.Open(output, false);
            // InnerText joins all text without separators, so callers check for substrings.
            return preview.MainDocumentPart!.Document.Body!.InnerText;
        }
        finally
        {
            File.Delete(input);
            File.Delete(output);
        }
    }
}
