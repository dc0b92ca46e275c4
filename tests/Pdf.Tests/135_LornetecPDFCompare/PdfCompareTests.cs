/*
 * Builds text-extraction pages by hand, with every character a 6 by 10 point box, and feeds them
 * to the comparer with hand-written edit scripts of Equal and DelIns operations. From these come
 * the change list, the scroll map, the per-line word summary and the highlight outlines made from
 * the union of rectangles. MakeGenerator wires a ChangeListGenerator from its parts, and Align
 * pairs both pages' labelled text elements with an edit script. The script must spell the
 * concatenated page text exactly, so the multi-line test takes its Equal parts from TextOf rather
 * than typing them.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Collections;
using Lornetec.Monitoring;
using Lornetec.PDF.Common;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.Compare;
using Lornetec.PDF.Compare.Changes;
using Lornetec.PDF.Compare.Highlights;
using Lornetec.PDF.Compare.ScrollAlignment;
using Lornetec.PDF.Compare.StylesDiff;
using Lornetec.PDF.Compare.Summaries;
using Lornetec.PDF.PDFium;
using Lornetec.PDF.PDFiumTextExtraction;
using Xunit;
using PdfPage = Lornetec.PDF.PDFiumTextExtraction.Page;

namespace Lornetec.Pdf.Tests;

/// <summary>
/// The comparer's rules after text extraction (the served PDFium cannot extract text): change
/// list, scroll map and highlight outlines built from constructed page texts and edit scripts.
/// </summary>
public class PdfCompareTests
{
    private const float CharWidth = 6;
    private const float LineHeight = 10;

    /// <summary>One page of one paragraph per given line; every character is 6 x 10 points.</summary>
    private static PdfPage MakePage(params string[] lines)
    {
        var index = 0;
        var paragraphs = lines.Select((text, lineIndex) =>
        {
            // Line tops are 100, 120, 140 and so on: each 10-point line is followed by a 10-point
            // gap.
            var top = 100 + lineIndex * 2 * LineHeight;
            var elements = new List<TextElement>();
            var word = new List<PDFiumDocument.TextCharacter>();
            for (var i = 0; i < text.Length; i++)
            {
                // Character i spans x 72 + 6i to 72 + 6(i + 1); for example the 'q' of "the quick
                // fox" (i = 4) spans 96 to 102.
                var rectangle = new Rectangle(72 + i * CharWidth, 72 + (i + 1) * CharWidth, top, top + LineHeight);
                // The running index is captured outside the lambda, so character indexes keep
                // counting across all lines of the page.
                var character = new PDFiumDocument.TextCharacter(text[i], FontSettings.Empty,
                    new Point(rectangle.Left, rectangle.Bottom), rectangle, AffineTransform.Identity, 0, index++);
                // A space closes the current word and becomes a separator element of its own, so
                // two spaces in a row give two separators and no empty word.
                if (text[i] == ' ')
                {
                    if (word.Count > 0) elements.Add(Word.FromCharacters(word));
                    word = new List<PDFiumDocument.TextCharacter>();
                    elements.Add(Separator.FromKnownSeparatorCharacter(character));
                }
                else
                {
                    word.Add(character);
                }
            }
            // The last word has no trailing space, so it is added here.
            if (word.Count > 0) elements.Add(Word.FromCharacters(word));
            var line = new Line(0, elements.ToArray(), top, top + LineHeight);
            // Each line becomes a one-line paragraph whose index is its line index.
            return new Paragraph(new[] { line }, lineIndex);
        }).ToArray();

        // Page index 0 on a 612 by 792 page, with all three floating-paragraph lists empty.
        return new PdfPage(0, new Size(612, 792), paragraphs,
            new PdfPage.FloatingParagraphs(new Paragraph[0], new Paragraph[0], new Paragraph[0]));
    }

    private static string TextOf(IEnumerable<LabeledTextElement> elements) =>
        string.Concat(elements.Select(e => e.TextElement.Text));

    private static ChangeListGenerator MakeGenerator()
    {
        var context = new ComparisonContext(null, null);
        var changeBuilder = new ChangeBuilder(new StylesInfoBuilder(new StylesDiffToChangeOutputConverter()), context);
        var markResolver = new DelInsMarkResolver(new TrackMessageUtils(new TrackContext(), null));
        // The generator and its change builder get the same ComparisonContext instance.
        return new ChangeListGenerator(context, changeBuilder, markResolver);
    }

    private static TextAlignmentResult Align(PdfPage left, PdfPage right, params Operation[] edits) =>
        new TextAlignmentResult(left.BodyText.LabeledTextElements.ToArray(), right.BodyText.LabeledTextElements.ToArray(), edits);

    [Fact]
    public void ReplacedWordBecomesOneReplaceChangeBetweenMatches()
    {
        var left = MakePage("the quick fox");
        var right = MakePage("the slow fox");
        Assert.Equal("the quick fox", TextOf(left.BodyText.LabeledTextElements));

        // GetChanges returns the changes, an unused middle value and the result kind.
        var (changes, _, kind) = MakeGenerator().GetChanges(
            Align(left, right, new Equal("the "), new DelIns("quick", "slow"), new Equal(" fox")));

        Assert.Equal(CompareResult.ResultKind.Normal, kind);
        var replace = Assert.Single(changes, c => c.IsReplace);
        Assert.Equal("quick", replace.LeftText);
        Assert.Equal("slow", replace.RightText);
        // The highlight covers the five characters of "quick" (x 96 to 126) on the first line.
        var rectangle = Assert.Single(replace.LeftRegion.Rectangles);
        // "quick" covers i = 4 to 8, so x runs from 72 + 4 * 6 = 96 to 72 + 9 * 6 = 126.
        Assert.Equal(96, rectangle.Left, 3);
        Assert.Equal(126, rectangle.Right, 3);
        Assert.Equal(0, replace.LeftRegion.PageIndex);
        // Matches are left out unless the algorithm settings ask for them (IncludeMatches).
        Assert.DoesNotContain(changes, c => c.IsMatch);
    }

    [Fact]
    public void InsertedWordIsAnInsertWithOnlyARightRegion()
    {
        var left = MakePage("one three");
        var right = MakePage("one two three");

        var (changes, _, _) = MakeGenerator().GetChanges(
            Align(left, right, new Equal("one "), new DelIns("", "two "), new Equal("three")));

        // With matches left out, the insert is the only change.
        var insert = Assert.Single(changes, c => !c.IsMatch);
        Assert.True(insert.IsInsert);
        Assert.Equal("two ", insert.RightText);
        Assert.Null(insert.LeftRegion);
        Assert.NotNull(insert.RightRegion);
    }

    [Fact]
    public void EqualTextGivesEntirelyEqualResult()
    {
        var (changes, _, kind) = MakeGenerator().GetChanges(
            Align(MakePage("same text"), MakePage("same text"), new Equal("same text")));

        Assert.Equal(CompareResult.ResultKind.DocumentsHaveEntirelyEqualText, kind);
        Assert.Empty(changes);
    }

    [Fact]
    public void ScrollMapMarksTheChangedLineAndCoversBothDocuments()
    {
        var left = MakePage("first line", "old words", "last line");
        var right = MakePage("first line", "new words", "last line");
        var leftText = TextOf(left.BodyText.LabeledTextElements);
        var rightText = TextOf(right.BodyText.LabeledTextElements);
        // The prefix and suffix are cut from the extracted text itself, so the Equal parts include
        // whatever joins the three paragraphs.
        var prefix = leftText[..leftText.IndexOf("old")];
        var suffix = leftText[(leftText.IndexOf("old") + 3)..];
        Assert.Equal(prefix + "new" + suffix, rightText);
        var edits = new Operation[] { new Equal(prefix), new DelIns("old", "new"), new Equal(suffix) };

        var (changes, _, _) = MakeGenerator().GetChanges(Align(left, right, edits));
        var (leftEdits, rightEdits) = EditWithLabeledTextElements.GetLeftAndRightEdits(
            edits, left.BodyText.LabeledTextElements, right.BodyText.LabeledTextElements);
        // Ignored changes are filtered out before the scroll map is built.
        var scrollMap = ScrollMapGenerator.GetScrollMap(
            changes.Where(c => c.Kind != Change.ChangeKind.IgnoredChange),
            new[] { left.PageSize }, leftEdits, new[] { right.PageSize }, rightEdits);

        // One page of 792 points per side, the trailing page gap removed.
        Assert.Equal(792, scrollMap.LeftLength, 3);
        Assert.Equal(792, scrollMap.RightLength, 3);
        // The changed word sits on the second line (top 120, bottom 130).
        var range = Assert.Single(scrollMap.LeftChangeRanges);
        Assert.True(range[0] < range[1]);
        Assert.True(range[0] > 0 && range[1] < 1);
        // A scroll map for one changed line needs at least two alignment points.
        Assert.True(scrollMap.AlignmentPoints.Count >= 2);
    }

    [Fact]
    public void ScrollMapAlignsTheLastEqualParagraph()
    {
        var left = MakePage("same words");
        var right = MakePage("same words");
        var (leftEdits, rightEdits) = EditWithLabeledTextElements.GetLeftAndRightEdits(
            new Operation[] { new Equal(TextOf(left.BodyText.LabeledTextElements)) },
            left.BodyText.LabeledTextElements, right.BodyText.LabeledTextElements);

        // The right page is twice as tall, so only the equal line's region keeps it level (top 100).
        var scrollMap = ScrollMapGenerator.GetScrollMap(new Change[0],
            new[] { left.PageSize }, leftEdits, new[] { new Size(612, 1584) }, rightEdits);

        // Both tops are 100, so an alignment point near (100, 100) shows the equal line kept level
        // despite the different page heights.
        Assert.Contains(scrollMap.AlignmentPoints, p => System.Math.Abs(p[0] - 100) < 1 && System.Math.Abs(p[1] - 100) < 1);
    }

    [Fact]
    public void ParagraphSummaryGivesEachWordTheIndexOfItsLine()
    {
        var lines = MakePage("one two", "three").BodyText.Paragraphs
            .Select((p, i) => new Line(i, p.Lines[0].TextElements.ToArray(), 0, 0)).ToArray();

        var words = ParagraphInformation.FromTextExtractionParagraph(new Paragraph(lines, 0)).Words;

        // Separators are not words, so three words give indexes 0, 0 and 1.
        Assert.Equal(new[] { 0, 0, 1 }, words.Select(w => w.LineIndex));
    }

    [Fact]
    public void OverlappingRectanglesGiveOneOutline()
    {
        var outlines = RectangleToOutlineConverter.FindOutlineFromUnionOfRectangle(
            new[] { new Rectangle(0, 10, 0, 10), new Rectangle(5, 15, 5, 15) }).ToList();

        var outline = Assert.Single(outlines);
        // An L-shaped union of two squares has eight corners.
        Assert.Equal(8, outline.Length);
        // The union's x range is 0 to 15, the outer edges of the two squares.
        Assert.Equal(0, outline.Min(p => p.X), 3);
        Assert.Equal(15, outline.Max(p => p.X), 3);
    }

    [Fact]
    public void SeparateRectanglesGiveSeparateOutlines()
    {
        var outlines = RectangleToOutlineConverter.FindOutlineFromUnionOfRectangle(
            new[] { new Rectangle(0, 10, 0, 10), new Rectangle(20, 30, 0, 10) }).ToList();

        // The squares are 10 points apart, so no union joins them, and each keeps its four
        // corners.
        Assert.Equal(2, outlines.Count);
        Assert.All(outlines, o => Assert.Equal(4, o.Length));
    }

    [Fact]
    public void WordsOfOneLineOverlappingInXMergeIntoOneBox()
    {
        // Same top and bottom: the second word must stay in the sweep after the first one ends.
        var outlines = RectangleToOutlineConverter.FindOutlineFromUnionOfRectangle(
            new[] { new Rectangle(0, 10, 0, 10), new Rectangle(5, 20, 0, 10) }).ToList();

        var outline = Assert.Single(outlines);
        Assert.Equal(4, outline.Length);
        // The union is the single box from x 0 to 20 and y 0 to 10.
        Assert.Equal(20, outline.Max(p => p.X), 3);
    }
}
