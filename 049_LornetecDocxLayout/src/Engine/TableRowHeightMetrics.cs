using System.Linq;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Text;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Shared <c>w:trHeight</c> arithmetic and trailing-marker row bookkeeping, so the
/// block-level row flow and the floating-anchor placement see the same numbers.
/// </summary>
internal static class TableRowHeightMetrics
{
    /// <summary>
    /// Applies a row's declared <c>w:trHeight</c> to its content height. An "atLeast" row
    /// grows to at least the declared height plus its vertical margins; an "exact" row
    /// takes the declared height plus its bottom margin, less the border inset.
    /// </summary>
    internal static double ApplyRowHeight(
        TableRowProperties properties,
        double rowHeight,
        double maxVMargin,
        double maxBottomMargin,
        double exactHeightBorderInset) => properties.HeightRule switch
    {
        TableRowHeightRule.AtLeast =>
            Math.Max(rowHeight, properties.Height + maxVMargin),
        TableRowHeightRule.Exact =>
            Math.Max(0.0, properties.Height + maxBottomMargin - exactHeightBorderInset),
        _ => rowHeight,
    };

    /// <summary>
    /// The height to trim off a row's (or vertical-merge span's) tallest cell when its
    /// final line is Word's conventional <b>empty, no-run trailing table-end marker</b>.
    /// Such a paragraph owns its full ink box on its last line, so its box — bottom
    /// margin included — hangs below the visible row ink.
    /// No such paragraph (the common case) and a non-paragraph trailing block return 0,
    /// leaving the existing row/span height untouched.
    /// </summary>
    internal static double TrailingMarkerCharge(
        IReadOnlyList<BlockFrame> blocks, double contentTop, double contentHeight)
    {
        // Walk back from the last block; paragraphs with no lines are skipped, so the marker can
        // sit before them.
        for (int i = blocks.Count - 1; i >= 0; i--)
        {
            if (blocks[i] is not ParagraphFrame paragraph)
            {
                return 0; // a non-paragraph block sits after this one; never this shape
            }

            var lines = blocks[i].Lines;
            if (lines.Count == 0)
            {
                // A paragraph that produced no lines adds nothing to the cell height, so the block
                // before it is checked instead.
                continue;
            }

            var last = lines[^1];
            if (!LineHasNoVisibleContent(last))
            {
                return 0; // the cell's trailing paragraph carries ink; nothing to trim
            }

            double markerAfter = paragraph.ShadingSpaceAfter;
            if (lines.Count > 1)
            {
                // When the marker wrapped onto its own line, that whole line plus the shading
                // space after is charged; a 12pt line with 6pt after trims 18.
                return last.Bounds.Height + markerAfter; // marker is its own wrapped line
            }

            // Single-line marker: charge what hangs below real ink on the row. Our paragraphs
            // carry no trailing below-text emitter, so "real ink" is the preceding block —
            // but only while it sits flush: the content height is measured to the margin
            // bottom, so a trailing gap no paragraph fills (e.g. an AtLeast height floor)
            // would be invisible here. Anchor the marker to the nearest non-empty block whose
            // box the content height actually reaches.
            double anchorBottom = contentTop;
            // Empty zero-height blocks are skipped. If no earlier block is found, the anchor stays
            // at the content top and the whole content height is charged.
            for (int j = i - 1; j >= 0; j--)
            {
                if (blocks[j].Lines.Count == 0 && blocks[j].Bounds.Height <= 0)
                {
                    continue;
                }

                double bottom = blocks[j].Bounds.Y + blocks[j].Bounds.Height
                    + (blocks[j] is ParagraphFrame sp ? sp.ShadingSpaceAfter : 0);
                anchorBottom = bottom;
                break;
            }

            // For example, content top 100, height 40 and an anchor bottom of 125 trim 15. The
            // result is clamped at 0 when the anchor block reaches below the content bottom.
            return Math.Max(0.0, contentTop + contentHeight - anchorBottom);
        }

        // An empty list, or one with only line-less paragraphs, trims nothing.
        return 0;
    }

    /// <summary>
    /// A line with no image, text box or shape and only expandable whitespace in its runs
    /// carries no visible ink.
    /// </summary>
    private static bool LineHasNoVisibleContent(LineFrame line) =>
        line.Images.Count == 0 && line.TextBoxes.Count == 0 && line.Shapes.Count == 0
        && !line.Runs.Any(static run => run.Text.Any(static ch => !LayoutWhitespace.IsExpandable(ch)));
}
