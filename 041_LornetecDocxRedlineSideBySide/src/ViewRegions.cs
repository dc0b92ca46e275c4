using Ideal = Lornetec.ComparisonData.Converters.Ideal;
using Lornetec.Docx.ChangeList.Models.Primitives;

namespace Lornetec.Docx.RedlineSideBySide;

// Per page, the union of the spans' extents, as rectangles and outlines.
internal static class ViewRegions
{
    /// <summary>
    /// Null, not an empty list, when there are no spans; pages come out in ascending index order
    /// whatever order the spans list them in.
    /// </summary>
    internal static List<Ideal.Region>? IdealRegions(IReadOnlyList<SpanGeometry> spans) =>
        spans.Count == 0
            ? null
            : spans.SelectMany(s => s.Regions)
                .GroupBy(r => r.PageIndex)
                .OrderBy(g => g.Key)
                .Select(g => IdealRegion(g.Key, g.SelectMany(r => r.Rectangles)))
                .ToList();

    internal static Ideal.Region IdealRegion(int pageIndex, IEnumerable<Rectangle> wordBoxes)
    {
        // Edges are normalised first so the overlap and gap tests below can assume Top <= Bottom
        // and Left <= Right.
        var boxes = UnionWords(wordBoxes.Select(r => Norm(r)));
        return new Ideal.Region
        {
            PageIndex = pageIndex,
            Rectangles = boxes.Select(b => new Ideal.Rectangle
            {
                Left = b.Left, Top = b.Top, Right = b.Right, Bottom = b.Bottom,
            }).ToList(),
            // The outline of the union of the boxes.
            Paths = PDF.Compare.RectangleToOutlineConverter.FindOutlineFromUnionOfRectangle(
                    boxes, 100f)
                .Select(outline => outline.Select(p => new double[] { p.X, p.Y }).ToList()).ToList(),
        };

        static PDF.Common.Primitives.Rectangle Norm(Rectangle r) => PDF.Common.Primitives.Rectangle.FromEdges(
            Math.Min(r.Left, r.Right), Math.Max(r.Left, r.Right),
            Math.Min(r.Top, r.Bottom), Math.Max(r.Top, r.Bottom));
    }

    // Word boxes that overlap vertically by more than half the smaller height are merged into one line box.
    private static List<PDF.Common.Primitives.Rectangle> UnionWords(
        IEnumerable<PDF.Common.Primitives.Rectangle> words)
    {
        var boxes = new List<PDF.Common.Primitives.Rectangle>();
        // Sorting by top then left lets each word join the line it first meets, so a line box
        // grows in reading order.
        foreach (var word in words.OrderBy(b => b.Top).ThenBy(b => b.Left))
        {
            // Example: a line 10 high and a word 8 high overlapping by 5 merge, since 5 > 0.5 * 8
            // = 4.
            var i = boxes.FindIndex(line => Math.Min(line.Bottom, word.Bottom) - Math.Max(line.Top, word.Top)
                > 0.5 * Math.Min(line.Bottom - line.Top, word.Bottom - word.Top));
            if (i < 0)
            {
                boxes.Add(word);
                continue;
            }

            var line = boxes[i];
            boxes[i] = PDF.Common.Primitives.Rectangle.FromEdges(
                Math.Min(line.Left, word.Left), Math.Max(line.Right, word.Right),
                Math.Min(line.Top, word.Top), Math.Max(line.Bottom, word.Bottom));
        }
        // Lines separated by a small gap must read as ONE region: a line is extended down to the next one
        // when the gap between them is under three quarters of its height.
        boxes.Sort((a, b) => a.Top.CompareTo(b.Top));
        for (var i = 0; i + 1 < boxes.Count; i++)
        {
            var line = boxes[i];
            var lower = boxes[i + 1];

            var gap = lower.Top - line.Bottom;
            // Only a positive gap is closed; touching or overlapping lines are left as they are.
            if (gap > 0 && gap < 0.75 * (line.Bottom - line.Top))
            {
                // Only the bottom moves, to the lower line's top, so the two boxes meet without
                // overlapping.
                boxes[i] = PDF.Common.Primitives.Rectangle.FromEdges(
                    line.Left, line.Right, line.Top, lower.Top);
            }
        }
        return ClearSeams(boxes);
    }

    // Line edges within a few points of the set's outer left or right edge are snapped onto it, so
    // neighbouring lines' outline corners don't nearly coincide.
    private static List<PDF.Common.Primitives.Rectangle> ClearSeams(List<PDF.Common.Primitives.Rectangle> lines)
    {
        // Min and Max would throw on an empty list.
        if (lines.Count == 0)
        {
            return lines;
        }

        const double Seam = 7d;
        var left = lines.Min(l => l.Left);
        var right = lines.Max(l => l.Right);
        return lines.Select(l => PDF.Common.Primitives.Rectangle.FromEdges(
            l.Left > left && l.Left < left + Seam ? left : l.Left,
            l.Right < right && l.Right > right - Seam ? right : l.Right,
            l.Top, l.Bottom)).ToList();
    }

    internal static List<Ideal.Mark>? MarkAt(SideGeometry geometry, string? paraId, ChangeGroup group)
    {
        var Band = RedlineSideBySide.ViewRegions.Band(geometry, paraId);
        // Header and footer changes get a mark on every region of the band; body changes only on
        // the first.
        return Band is null ? null : MarksAt(Band, !(PartOf(group) is null));
    }

    private static List<Ideal.Mark> MarksAt(IReadOnlyList<SimpleRegion> Band,
        bool whole = false) =>
        (whole ? Band : Band.Take(1)).Select(region =>
        {
            // The topmost rectangle sets the start mark, at its left edge and top.
            var first = region.Rectangles.OrderBy(r => Math.Min(r.Top, r.Bottom)).First();
            return Mark(region.PageIndex,
                Math.Min(first.Left, first.Right), Math.Min(first.Top, first.Bottom));
        }).ToList();

    internal static List<Ideal.Mark> EndMarks(IReadOnlyList<SimpleRegion> band) =>
        band.TakeLast(1).Select(region =>
        {
            // The bottommost rectangle of the last region sets the end mark, at its left edge and
            // bottom.
            var last = region.Rectangles.OrderBy(r => Math.Max(r.Top, r.Bottom)).Last();
            return Mark(region.PageIndex,
                Math.Min(last.Left, last.Right), Math.Max(last.Top, last.Bottom));
        }).ToList();

    private static Ideal.Mark Mark(int pageIndex, double x, double y) =>
        new() { PageIndex = pageIndex, Point = [x, y] };

    // A paragraph's regions on one side, or null when the paragraph is unknown, has none, or its
    // first region has no rectangles.
    internal static IReadOnlyList<SimpleRegion>? Band(SideGeometry geometry, string? paraId) =>
        paraId is not null && geometry.ParagraphRegions.TryGetValue(paraId, out var band) && band.Count > 0
            && band[0].Rectangles.Count > 0
            ? band
            : null;

    // Header or footer details when the group's part is one, otherwise null.
    internal static Ideal.DocumentPartDetails? PartOf(ChangeGroup group) => group.Part.Contains("header",
        StringComparison.OrdinalIgnoreCase) ? new Ideal.DocumentPartDetails { Kind = "header" }
        : group.Part.Contains("footer", StringComparison.OrdinalIgnoreCase) ? new Ideal.DocumentPartDetails { Kind = "footer" }
        : null;
}
