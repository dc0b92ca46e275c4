/*
 * Tests that write small Word documents, run the comparer on a left and right pair, and then read
 * back the revision document it saves. The inputs come from the base class's WriteDocx for plain
 * text, or from WriteBody, which swaps a document's whole body for given blocks. ReadRevisions
 * collects the inserted text, the deleted text and the full body text, so tests can check which
 * words were marked. Each test builds its own comparer from a new temp file factory.
 */
using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Compare;
using Lornetec.Docx.Compare.Config;
using Xunit;

namespace Lornetec.Word.Tests;

public sealed class DocxComparerTests : DocxCompareTestBase
{
    public DocxComparerTests() : base("docxcompare-") { }

    /// <summary>
    /// A fresh temp file factory on every call means no comparer or temp-file state carries over
    /// between comparisons.
    /// </summary>
    private DocxComparer NewComparer() => NewComparer(NewTempFileFactory());

    /// <summary>
    /// Default comparison settings apart from output options; the layout-agnostic test builds its
    /// own config instead.
    /// </summary>
    private DocxCompareResult Compare(string left, string right) =>
        NewComparer().Compare(left, right, new DocxCompareConfig { Output = NewOutputOptions() });

    private static (string inserted, string deleted, string body) ReadRevisions(string path)
    {
        // Opened read-only; the revision file is only inspected here.
        using var doc = WordprocessingDocument.Open(path, false);
        var body = doc.MainDocumentPart!.Document.Body!;
        var inserted = string.Concat(body.Descendants<InsertedRun>().SelectMany(r => r.Descendants<Text>()).Select(t => t.Text));
        // Deleted runs hold their characters in DeletedText rather than Text, so deletions are
        // read from a different element type than insertions.
        var deleted = string.Concat(body.Descendants<DeletedRun>().SelectMany(r => r.Descendants<DeletedText>()).Select(t => t.Text));
        return (inserted, deleted, body.InnerText);
    }

    [Fact]
    public void Compare_ChangedWord_WritesDeletionAndInsertion()
    {
        var left = WriteDocx("left.docx", "The quick brown fox jumps over the lazy dog.");
        var right = WriteDocx("right.docx", "The quick red fox jumps over the lazy dog.");

        var result = Compare(left, right);

        var (inserted, deleted, _) = ReadRevisions(result.RevisionDocxFilePath);
        Assert.Contains("red", inserted);
        Assert.Contains("brown", deleted);
        // "quick" appears in both versions, so it must be in no revision; this shows the change is
        // marked per word, not as a replaced sentence.
        Assert.DoesNotContain("quick", inserted + deleted);
    }

    private string WriteBody(string name, params OpenXmlElement[] blocks)
    {
        // WriteDocx produces a valid package first; its body is then emptied, so only the given
        // blocks remain.
        var path = WriteDocx(name, "x");
        using var doc = WordprocessingDocument.Open(path, true);
        var body = doc.MainDocumentPart!.Document.Body!;
        body.RemoveAllChildren();
        body.Append(blocks);
        return path;
    }

    /// <summary>
    /// A one-cell table reading "Same", built fresh on each call so it can be placed twice in one
    /// body.
    /// </summary>
    private static Table SameCellTable() => new(
        new TableGrid(new GridColumn { Width = "2000" }),
        new TableRow(new TableCell(new Paragraph(new Run(new Text("Same"))))));

    [Fact]
    public void Compare_BookmarkEndRepeated_StillWritesTheRevision()
    {
        // The bookmark has two BookmarkEnd elements with the same Id; the comparison must still
        // produce the insertion despite the duplicate end.
        var left = WriteBody("left.docx", new Paragraph(new BookmarkStart { Id = "1", Name = "bm" },
            new Run(new Text("Some text here.")), new BookmarkEnd { Id = "1" }, new BookmarkEnd { Id = "1" }));
        var right = WriteDocx("right.docx", "Some other text here.");

        var (inserted, _, _) = ReadRevisions(Compare(left, right).RevisionDocxFilePath);
        Assert.Contains("other", inserted);
    }

    [Fact]
    public void Compare_LayoutAgnostic_TwoInsertedTablesWithTheSameText_AreBothInserted()
    {
        var left = WriteDocx("left.docx", "Intro paragraph here.", "Closing paragraph here.");
        // The right side adds two identical tables split by an empty paragraph; neither may be
        // merged with or matched against the other.
        var right = WriteBody("right.docx", new Paragraph(new Run(new Text("Intro paragraph here."))), SameCellTable(),
            new Paragraph(), SameCellTable(), new Paragraph(new Run(new Text("Closing paragraph here."))));

        var result = NewComparer().Compare(left, right, new DocxCompareConfig
        {
            Output = NewOutputOptions(),
            DocxCompareCompatibilityMode = DocxCompareCompatibilityMode.LayoutAgnosticFromPdf,
            LayoutAgnosticStructureSide = Lornetec.Utilities.NetStandard.Side.Left,
        });

        using var doc = WordprocessingDocument.Open(result.RevisionDocxFilePath, false);
        // Two tables means each inserted table was written separately.
        Assert.Equal(2, doc.MainDocumentPart!.Document.Body!.Descendants<Table>().Count());
    }

    [Fact]
    public void Compare_IdenticalDocuments_WritesNoRevisions()
    {
        var left = WriteDocx("left.docx", "Nothing changes here.");
        var right = WriteDocx("right.docx", "Nothing changes here.");

        var result = Compare(left, right);

        var (inserted, deleted, body) = ReadRevisions(result.RevisionDocxFilePath);
        // Neither insertions nor deletions may appear, yet the unchanged text must still be in the
        // body.
        Assert.Equal(string.Empty, inserted + deleted);
        Assert.Contains("Nothing changes here.", body);
    }

    private string WriteTableDocx(string name, params string[] rows)
    {
        // One column 4000 wide; each string becomes a row with a single cell.
        var table = new Table(new TableGrid(new GridColumn { Width = "4000" }));
        table.Append(rows.Select(text => new TableRow(new TableCell(new Paragraph(new Run(new Text(text)))))));
        return WriteBody(name, new Paragraph(new Run(new Text("Before the table."))), table);
    }

    [Fact]
    public void Compare_RemovedTableRow_MarksTheRowDeleted()
    {
        var left = WriteTableDocx("left.docx", "Alpha row", "Bravo row", "Charlie row");
        var right = WriteTableDocx("right.docx", "Alpha row", "Charlie row");

        var result = Compare(left, right);

        using var doc = WordprocessingDocument.Open(result.RevisionDocxFilePath, false);
        // Assert.Single with a predicate needs exactly one row containing "Bravo": the removed row
        // stays in the output rather than vanishing.
        var row = Assert.Single(doc.MainDocumentPart!.Document.Body!.Descendants<TableRow>(), r => r.InnerText.Contains("Bravo"));
        // A row deletion is marked by a Deleted element in the row properties, not by deleted
        // runs.
        Assert.NotNull(row.TableRowProperties?.GetFirstChild<Deleted>());
    }

    [Fact]
    public void Compare_RemovedWord_WritesOnlyADeletion()
    {
        var left = WriteDocx("left.docx", "Keep alpha and beta words.");
        var right = WriteDocx("right.docx", "Keep alpha words.");

        var result = Compare(left, right);

        var (inserted, deleted, _) = ReadRevisions(result.RevisionDocxFilePath);
        // Removing a word must produce no insertion at all.
        Assert.Equal(string.Empty, inserted);
        Assert.Contains("beta", deleted);
        // "alpha" is in both versions, so it must stay outside the deletion.
        Assert.DoesNotContain("alpha", deleted);
    }

    /// <summary>
    /// Outer columns are 3000 and 6000; the nested table is 5000 pct wide, which is 100% because
    /// pct widths count fiftieths of a percent, and each inner cell is 2500 pct, so 50%.
    /// </summary>
    private static Table NestedPercentTable() => new(
        new TableGrid(new GridColumn { Width = "3000" }, new GridColumn { Width = "6000" }),
        new TableRow(new TableCell(new Paragraph(new Run(new Text("Outer")))), new TableCell(
            new Table(new TableProperties(new TableWidth { Width = "5000", Type = TableWidthUnitValues.Pct }),
                new TableGrid(new GridColumn { Width = "3000" }, new GridColumn { Width = "3000" }),
                new TableRow(
                    new TableCell(new TableCellProperties(new TableCellWidth { Width = "2500", Type = TableWidthUnitValues.Pct }),
                        new Paragraph(new Run(new Text("Inner one")))),
                    new TableCell(new TableCellProperties(new TableCellWidth { Width = "2500", Type = TableWidthUnitValues.Pct }),
                        new Paragraph(new Run(new Text("Inner two")))))),
            new Paragraph())));

    [Fact]
    public void Compare_NestedPercentTable_ResolvesCellWidthsAgainstTheContainingCell()
    {
        // Only the intro paragraphs differ, so the identical nested table is carried into the
        // revision document.
        var left = WriteBody("left.docx", new Paragraph(new Run(new Text("Old intro."))), NestedPercentTable());
        var right = WriteBody("right.docx", new Paragraph(new Run(new Text("New intro."))), NestedPercentTable());

        using var doc = WordprocessingDocument.Open(Compare(left, right).RevisionDocxFilePath, false);
        var innerCell = doc.MainDocumentPart!.Document.Body!.Descendants<TableCell>().First(c => c.InnerText == "Inner one");
        // 2500 of 5000 is half, and half of the containing 6000 cell gives the expected 3000.
        Assert.Equal("3000", innerCell.TableCellProperties!.TableCellWidth!.Width!.Value);
    }
}
