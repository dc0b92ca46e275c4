using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFiumTextExtraction;
using Lornetec.PDF.PDFiumTextExtraction.TextExtraction.Segmentation;
using Xunit;

namespace Lornetec.Pdf.Tests;

/// <summary>
/// Reading-order rules of the XY-cut segmentation on constructed text-line boxes (page Y grows
/// downward), and the header-first point order the header/footer page state sorts by.
/// </summary>
public class ReadingOrderTests
{
    private static readonly Size Page = new Size(612, 792);

    private static Rectangle LineBox(float left, float top, float width = 200, float height = 10)
        => new Rectangle(left, left + width, top, top + height);

    [Fact]
    public void TwoColumnsAreReadLeftColumnFirstThenTopToBottom()
    {
        // Lines of the right column are listed first and interleaved, so only the cut can order them.
        var boxes = new[]
        {
            ("R1", LineBox(340, 100)), ("L1", LineBox(50, 100)),
            ("R2", LineBox(340, 114)), ("L2", LineBox(50, 114)),
            ("R3", LineBox(340, 128)), ("L3", LineBox(50, 128)),
        };

        var decomposition = SegmentationTools.FastCoarseXYCut(Page, boxes, b => b.Item2);

        Assert.Equal(2, decomposition.Blocks.Count);
        Assert.Equal(new[] { "L1", "L2", "L3" }, decomposition.Blocks[0].Contents.Select(b => b.Item1).OrderBy(s => s));
        Assert.Equal(new[] { "R1", "R2", "R3" }, decomposition.Blocks[1].Contents.Select(b => b.Item1).OrderBy(s => s));
        Assert.True(decomposition.Blocks[0].Bounds.Right < decomposition.Blocks[1].Bounds.Left);
        Assert.NotEmpty(decomposition.Cuts);
    }

    [Fact]
    public void LargeVerticalGapSplitsOneColumnIntoParagraphsTopFirst()
    {
        var boxes = new[]
        {
            ("P2a", LineBox(50, 400)), ("P1a", LineBox(50, 100)),
            ("P2b", LineBox(50, 414)), ("P1b", LineBox(50, 114)),
        };

        var decomposition = SegmentationTools.FastCoarseXYCut(Page, boxes, b => b.Item2);

        Assert.Equal(2, decomposition.Blocks.Count);
        Assert.True(decomposition.Blocks[0].Bounds.Bottom < decomposition.Blocks[1].Bounds.Top);
        Assert.All(decomposition.Blocks[0].Contents, b => Assert.StartsWith("P1", b.Item1));
        Assert.All(decomposition.Blocks[1].Contents, b => Assert.StartsWith("P2", b.Item1));
    }

    [Fact]
    public void CloseLinesStayInOneBlock()
    {
        var boxes = new[] { ("a", LineBox(50, 100)), ("b", LineBox(50, 112)), ("c", LineBox(50, 124)) };

        var decomposition = SegmentationTools.FastCoarseXYCut(Page, boxes, b => b.Item2);

        Assert.Single(decomposition.Blocks);
        Assert.Equal(3, decomposition.Blocks[0].Contents.Count);
    }

    [Fact]
    public void LineJustBelowATallBoxStaysInItsBlockAfterAShortBoxInside()
    {
        // The short box starts inside the tall one; the last line starts 5 below the tall box's bottom.
        var boxes = new[] { ("tall", LineBox(50, 100, height: 100)), ("short", LineBox(60, 110, width: 100)), ("next", LineBox(50, 205)) };

        var decomposition = SegmentationTools.FastCoarseXYCut(Page, boxes, b => b.Item2);

        Assert.Single(decomposition.Blocks);
    }

    [Fact]
    public void NoBoxesGiveNoBlocks()
    {
        var decomposition = SegmentationTools.FastCoarseXYCut(Page, new Rectangle[0], b => b);

        Assert.Empty(decomposition.Blocks);
        Assert.Empty(decomposition.Cuts);
    }

    [Fact]
    public void DescendingPointSortPutsHeaderLineFirstInReadingOrder()
    {
        // The header/footer page state sorts fragments with -1 * BottomLeft.CompareTo: the top
        // line must come first (headers are taken from the start), left before right on a line.
        var points = new[] { new Point(300, 700), new Point(50, 40), new Point(300, 40), new Point(50, 700) }.ToList();

        points.Sort((a, b) => -1 * a.CompareTo(b));

        Assert.Equal(new[] { new Point(50, 40), new Point(300, 40), new Point(50, 700), new Point(300, 700) }, points);
    }

    [Fact]
    public void HeaderBoundsGivenToTheBuilderReachTheBuiltConfig()
    {
        var bounds = new List<List<Rectangle>> { new() { LineBox(50, 20) }, new() };

        var config = new TextExtractionConfigBuilder().WithTextHeaderBounds(bounds).Build();

        Assert.Same(bounds, config.TextHeaderBoundingBoxesByPage);
    }
}
