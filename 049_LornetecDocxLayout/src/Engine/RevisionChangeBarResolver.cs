/*
 * Resolve walks the page's body frames through CollectIntervals and records a (top, bottom) band
 * for each revision-bearing line, each deleted row and each qualifying paragraph-mark line. It
 * then sorts those bands and merges them into bars in the left margin. Table cells are walked
 * recursively, so lines inside nested tables are included. Frames other than tables and paragraphs
 * add nothing. The interval list stays null until Append first runs, so a null list means no
 * revisions and an empty result.
 */
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Derives the page's tracked-change bars: line bands holding runs, images, text boxes or
/// shapes with revisions, rows marked deleted, and the last line of a paragraph whose mark
/// was inserted or deleted. Bidi pages get no bars.
/// </summary>
internal static class RevisionChangeBarResolver
{
    public static IReadOnlyList<RevisionChangeBar> Resolve(
        PendingPage page,
        IReadOnlyList<BlockFrame> body)
    {
        if (page.PageSetup.Bidi)
            return Array.Empty<RevisionChangeBar>();

        List<(double Top, double Bottom)>? intervals = null;
        CollectIntervals(body, ref intervals);

        // Past this check at least one interval exists, so reading intervals[0] below is safe.
        if (intervals is null)
            return Array.Empty<RevisionChangeBar>();

        // The bar sits in the left margin, at most 36pt (or half the margin) from its edge.
        double marginWidth = page.ContainerX;
        // Example: ContainerX 100 gives width min(50, 36) = 36 and barX 64. ContainerX 40 gives
        // width 20 and barX 20, so the bar's right edge always meets the margin edge.
        double barWidth = Math.Min(marginWidth / 2d, 36d);
        double barX = marginWidth - barWidth;

        // Bands that touch or lie within 1pt of each other merge into one bar.
        intervals.Sort(static (a, b) => a.Top.CompareTo(b.Top));
        var bars = new List<RevisionChangeBar>();
        var (top, bottom) = intervals[0];

        // After sorting, each interval either extends the open bar or closes it. For example,
        // (10,20), (20.5,30), (40,50) become bars 10–30 and 40–50.
        for (int i = 1; i < intervals.Count; i++)
        {
            var (next, nextBottom) = intervals[i];

            if (next <= bottom + 1d)
            {
                bottom = Math.Max(bottom, nextBottom);
                continue;
            }

            bars.Add(new RevisionChangeBar(barX, top, bottom, 0.72));
            top = next;
            bottom = nextBottom;
        }

        // The loop only emits a bar when it finds a gap, so the last open bar is flushed here.
        bars.Add(new RevisionChangeBar(barX, top, bottom, 0.72));

        return bars;

        static void CollectIntervals(
            IReadOnlyList<BlockFrame> blocks,
            ref List<(double Top, double Bottom)>? intervals)
        {
            foreach (var block in blocks)
            {
                switch (block)
                {
                    case TableFrame table:
                        foreach (var row in table.Rows)
                        {
                            if (row.Source.Properties.Deleted)
                            {
                                // A deleted row marks its whole band without recursing.
                                Append(ref intervals, row.Bounds.Y, row.Bounds.Y + row.Bounds.Height);
                                continue;
                            }

                            foreach (var cell in row.Cells)
                            {
                                CollectIntervals(cell.Blocks, ref intervals);
                            }
                        }

                        break;

                    case ParagraphFrame paragraph:
                        foreach (var line in paragraph.ParagraphLines)
                        {
                            if (LineHasRunRevisions(line))
                                Append(ref intervals, line.Bounds.Y, line.Bounds.Y + line.Bounds.Height);
                        }

                        // Only the final fragment's last line is marked for a paragraph-mark
                        // revision. That line may already have been appended for run revisions,
                        // and the resulting overlap merges away.
                        if (IsMarkRevision(paragraph) && paragraph.ParagraphLines is { Count: > 0 } lines)
                        {
                            var last = lines[^1];
                            Append(ref intervals, last.Bounds.Y, last.Bounds.Y + last.Bounds.Height);
                        }

                        break;
                }
            }
        }

        static bool IsMarkRevision(ParagraphFrame frame) =>
            frame.IsFinalFragment
            && (frame.Paragraph.Properties.InsertedParagraphMark
                || frame.Paragraph.Properties.DeletedParagraphMark);

        // Returns true at the first revision found among runs, images, text boxes and shapes,
        // checked in that order. A line with none of them returns false.
        static bool LineHasRunRevisions(LineFrame line)
        {
            foreach (var run in line.Runs)
            {
                if (run.HasRevision)
                    return true;
            }

            foreach (var image in line.Images)
            {
                if (image.HasRevision)
                    return true;
            }

            foreach (var textBox in line.TextBoxes)
            {
                if (textBox.HasRevision)
                    return true;
            }

            foreach (var shape in line.Shapes)
            {
                if (shape.HasRevision)
                    return true;
            }

            return false;
        }

        // Allocates the shared list on first use, which is what makes a null list mean that
        // nothing was collected.
        static void Append(
            ref List<(double Top, double Bottom)>? intervals,
            double top,
            double bottom)
        {
            (intervals ??= new()).Add((top, bottom));
        }
    }
}
