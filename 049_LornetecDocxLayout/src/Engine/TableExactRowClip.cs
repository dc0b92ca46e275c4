using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Exact-height rows clip their text (Word behaviour): content that doesn't fit the fixed
/// row height is cut at the row edge rather than overflowing into the next row or bottom
/// border — the reverse of the grow rule.
/// </summary>
internal static class TableExactRowClip
{
    internal static bool Overflows(IReadOnlyList<BlockFrame> blocks, LayoutRect cellBounds)
    {
        // A hundredth-of-a-point tolerance keeps a line ending exactly on the row edge from
        // counting as overflow through rounding.
        const double fitEpsilon = 0.01;
        var exactBottom = cellBounds.Y + cellBounds.Height;
        foreach (var block in blocks)
        {
            foreach (var line in block.Lines)
            {
                if (line.Bounds.Y + line.Bounds.Height > exactBottom + fitEpsilon)
                {
                    // A single line past the bottom is enough; the rest need not be scanned.
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Unlike vertical cells, only the clip is set; lines keep their own rotation.
    /// </summary>
    internal static IReadOnlyList<BlockFrame> Stamp(
        IReadOnlyList<BlockFrame> blocks, LayoutRect clip)
        => LineStamper.Stamp(blocks, line => line with { ClipBounds = clip });
}
