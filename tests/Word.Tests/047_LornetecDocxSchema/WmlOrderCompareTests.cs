/*
 * Tests that the document comparer writes the elements it adds in WordprocessingML schema order.
 * Each test writes two small docx files with the base-class helpers and edits them with the Open
 * XML SDK so the two sides differ in section or numbering markup. It then runs Compare and reopens
 * the revision file to check the order of child elements by local name. The first test covers
 * section properties when the right side has no settings part. The second covers numbering
 * definitions from both sides that are merged, where each level's children were written out of
 * order.
 */
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Compare.Config;
using Xunit;

namespace Lornetec.Word.Tests;

/// <summary>
/// The comparer places the elements it adds in WordprocessingML order through 047's schema set.
/// </summary>
public sealed class WmlOrderCompareTests : DocxCompareTestBase
{
    public WmlOrderCompareTests() : base("wmlorder-") { }

    [Fact]
    public void Compare_RevisedWithFirstPageHeaderAndNoSettings_TracksRevisionsAndOrdersTheSection()
    {
        // The two sides differ only in the second paragraph ("beta" against "beta gamma"), so the
        // only inserted text expected is " gamma".
        var left = WriteDocx("left.docx", "alpha", "beta");
        var right = WriteDocx("right.docx", "alpha", "beta gamma");
        using (var doc = WordprocessingDocument.Open(left, true))
        {
            // The left section has pgSz, pgMar, cols and docGrid, but no header reference and no
            // titlePg.
            doc.MainDocumentPart!.Document.Body!.Append(new SectionProperties(
                new PageSize { Width = 11906, Height = 16838 }, new PageMargin { Top = 1440, Bottom = 1440 },
                new Columns { Space = "708" }, new DocGrid { LinePitch = 360 }));
        }
        using (var doc = WordprocessingDocument.Open(right, true))
        {
            var main = doc.MainDocumentPart!;
            // With the right's settings part deleted, the revision still has to end up with a
            // settings part that carries trackRevisions.
            main.DeletePart(main.DocumentSettingsPart!);
            var header = main.AddNewPart<HeaderPart>();
            header.Header = new Header(new Paragraph(new Run(new Text("Draft"))));
            // The right section adds a first-page header reference and titlePg and drops cols,
            // with its children appended in schema order.
            main.Document.Body!.Append(new SectionProperties(
                new HeaderReference { Type = HeaderFooterValues.First, Id = main.GetIdOfPart(header) },
                new PageSize { Width = 11906, Height = 16838 }, new PageMargin { Top = 1440, Bottom = 1440 },
                new TitlePage(), new DocGrid { LinePitch = 360 }));
        }

        // Layout changes are set to Show, and the assertions below expect a sectPrChange inside
        // the merged section properties.
        var config = new DocxCompareConfig
        {
            Output = NewOutputOptions(),
            StyleChanges = DocxStyleChangeOptions.Default with { LayoutChanges = StyleChangeState.Show },
        };

        var result = NewComparer(NewTempFileFactory()).Compare(left, right, config);

        using var revision = WordprocessingDocument.Open(result.RevisionDocxFilePath, false);
        var revised = revision.MainDocumentPart!;
        Assert.Equal(" gamma", string.Concat(revised.Document.Body!.Descendants<InsertedRun>().Select(r => r.InnerText)));
        Assert.NotNull(revised.DocumentSettingsPart!.Settings!.GetFirstChild<TrackRevisions>());
        // Single requires exactly one body-level sectPr in the revision.
        var sectPr = revised.Document.Body.Elements<SectionProperties>().Single();
        // The left-only cols joins the right's properties at its place in CT_SectPr, before titlePg.
        Assert.Equal(new[] { "headerReference", "pgSz", "pgMar", "cols", "titlePg", "docGrid", "sectPrChange" },
            sectPr.ChildElements.Select(e => e.LocalName));
        // The recorded previous properties list pgSz, pgMar, cols, titlePg and docGrid in schema
        // order, with no header reference.
        Assert.Equal(new[] { "pgSz", "pgMar", "cols", "titlePg", "docGrid" },
            sectPr.GetFirstChild<SectionPropertiesChange>()!.PreviousSectionProperties!.ChildElements.Select(e => e.LocalName));
        // The header reference's relationship id must resolve to a header part in the revision
        // package that still holds the right's "Draft" text.
        var headerId = sectPr.GetFirstChild<HeaderReference>()!.Id!.Value!;
        Assert.Equal("Draft", ((HeaderPart)revised.GetPartById(headerId)).Header!.InnerText);
    }

    /// <summary>
    /// Adds one abstract numbering (id 1) and one instance (numId 1), then gives every body
    /// paragraph numPr with ilvl 0 and numId 1. PrependChild keeps pPr as the paragraph's first
    /// child.
    /// </summary>
    private static void NumberParagraphs(string path, string levelText)
    {
        using var doc = WordprocessingDocument.Open(path, true);
        var main = doc.MainDocumentPart!;
        // The level's children are written out of the standard's order (lvlText first).
        main.AddNewPart<NumberingDefinitionsPart>().Numbering = new Numbering(
            new AbstractNum(new Level(new LevelText { Val = levelText }, new StartNumberingValue { Val = 1 },
                new NumberingFormat { Val = NumberFormatValues.Decimal }, new LevelJustification { Val = LevelJustificationValues.Left },
                new PreviousParagraphProperties(new Indentation { Left = "720", Hanging = "360" })) { LevelIndex = 0 }) { AbstractNumberId = 1 },
            new NumberingInstance(new AbstractNumId { Val = 1 }) { NumberID = 1 });
        foreach (var paragraph in main.Document.Body!.Elements<Paragraph>())
            paragraph.PrependChild(new ParagraphProperties(new NumberingProperties(new NumberingLevelReference { Val = 0 }, new NumberingId { Val = 1 })));
    }

    [Fact]
    public void Compare_ListsOnBothSides_MergesTheNumberingPartsWithLevelsInOrder()
    {
        var left = WriteDocx("left.docx", "alpha", "beta");
        var right = WriteDocx("right.docx", "alpha", "beta gamma");
        // The two sides differ only in the level text ("%1." against "%1)"), so both abstract
        // numberings must appear in the merged part as separate definitions.
        NumberParagraphs(left, "%1.");
        NumberParagraphs(right, "%1)");

        var result = NewComparer(NewTempFileFactory()).Compare(left, right, new DocxCompareConfig { Output = NewOutputOptions() });

        using var revision = WordprocessingDocument.Open(result.RevisionDocxFilePath, false);
        var revised = revision.MainDocumentPart!;
        // Takes the first level of each abstract numbering in the merged numbering part.
        var levels = revised.NumberingDefinitionsPart!.Numbering!.Elements<AbstractNum>().Select(a => a.GetFirstChild<Level>()!).ToList();
        // The right's definition comes first and the left's second.
        Assert.Equal(new[] { "%1)", "%1." }, levels.Select(l => l.LevelText!.Val!.Value));
        // Every merged level is rewritten into schema order: start, numFmt, lvlText, lvlJc, pPr.
        Assert.All(levels, l => Assert.Equal(new[] { "start", "numFmt", "lvlText", "lvlJc", "pPr" }, l.ChildElements.Select(e => e.LocalName)));
        // The first paragraph's recorded previous numbering must point at numId 2. The left's
        // instance, which was also 1, no longer shares the id that the right's list keeps.
        var change = revised.Document.Body!.Elements<Paragraph>().First().ParagraphProperties!.ParagraphPropertiesChange!;
        Assert.Equal(2, change.ParagraphPropertiesExtended!.NumberingProperties!.NumberingId!.Val!.Value);
    }
}
