using System;
using System.Runtime.CompilerServices;

namespace Lornetec.Tabs.Avalonia.Reorder;

/// <summary>One laid-out tab slot.</summary>
internal readonly record struct TabSlot(double X, double Width)
{
    /// <summary>
    /// Right edge of the slot, exclusive of the gap.
    /// </summary>
    public double Right => X + Width;

    public double Center => X + Width / 2d;
}

/// <summary>
/// Pure packed tab layout: equal-width slots laid out left to right, with an
/// optional insertion gap. Drag targeting must use the same packed
/// coordinates the view draws.
/// </summary>
internal static class TabStripLayout
{
    /// <summary>Returns one equal width fitted to the viewport.</summary>
    public static double SlotWidth(
        int count,
        double availableWidth,
        double minWidth,
        double maxWidth,
        double gapWidth = 0)
    {
        var (minimum, maximum) = Sanitize(minWidth, maxWidth);
        if (count <= 0)
        {
            // With nothing to lay out, the sanitized maximum is reported as the slot width.
            return maximum;
        }

        if (double.IsNaN(availableWidth) || double.IsInfinity(availableWidth))
        {
            // An unbounded viewport with an unbounded maximum falls back to 240, or to the minimum
            // if that is larger.
            return double.IsInfinity(maximum) ? Math.Max(minimum, 240d) : maximum;
        }

        // The gap is reserved before dividing: 600 px with a 60 px gap across 3 tabs gives 180
        // each, clamped to the min/max range.
        var contentWidth = availableWidth - Math.Max(0, gapWidth);
        return Math.Clamp(contentWidth / count, minimum, maximum);
    }

    /// <summary>
    /// Fills <paramref name="destination"/> with the packed slots, without
    /// allocating. At most <paramref name="destination"/>.Length slots are
    /// written; slots at or after the gap index are shifted by the gap width.
    /// </summary>
    public static void Compute(
        Span<TabSlot> destination,
        int count,
        double availableWidth,
        double minWidth,
        double maxWidth,
        int gapIndex = -1,
        double gapWidth = 0)
    {
        // Only as many slots as the span can hold are laid out, and the width is fitted to that
        // clamped count.
        count = Math.Min(count, destination.Length);
        if (count <= 0)
        {
            return;
        }

        var reservedGapWidth = GapWidth(gapIndex, gapWidth);
        var width = SlotWidth(count, availableWidth, minWidth, maxWidth, reservedGapWidth);
        // Without a gap, no slot index ever reaches the threshold.
        var gap = reservedGapWidth > 0 ? Math.Clamp(gapIndex, 0, count) : int.MaxValue;
        for (var index = 0; index < count; index++)
        {
            // With width 100 and the gap of 50 at index 1, the slots start at 0, 150 and 250.
            destination[index] = new TabSlot(index * width + (index >= gap ? reservedGapWidth : 0d), width);
        }
    }

    /// <summary>
    /// The equal slots as a new array; see the span overload above.
    /// </summary>
    public static TabSlot[] Compute(
        int count,
        double availableWidth,
        double minWidth,
        double maxWidth,
        int gapIndex = -1,
        double gapWidth = 0)
    {
        // A negative count yields an empty array instead of throwing.
        var slots = new TabSlot[Math.Max(count, 0)];
        Compute(slots, count, availableWidth, minWidth, maxWidth, gapIndex, gapWidth);
        return slots;
    }

    /// <summary>
    /// The packed strip's width: the right edge of the last of <paramref name="count"/> slots,
    /// plus the gap when it sits after the last slot (a gap before it already shifts that slot).
    /// </summary>
    public static double Extent(
        ReadOnlySpan<TabSlot> slots,
        int count,
        int gapIndex = -1,
        double gapWidth = 0)
    {
        count = Math.Min(count, slots.Length);
        var reservedGapWidth = GapWidth(gapIndex, gapWidth);
        if (count <= 0)
        {
            return reservedGapWidth;
        }

        var right = slots[count - 1].Right;
        return reservedGapWidth > 0 && gapIndex >= count ? right + reservedGapWidth : right;
    }

    private static double GapWidth(int gapIndex, double gapWidth)
    {
        // The !(x > 0) form also rejects NaN gap widths.
        if (gapIndex < 0 || !(gapWidth > 0))
        {
            return 0;
        }

        return gapWidth;
    }

    private static (double MinimumWidth, double MaximumWidth) Sanitize(double minWidth, double maxWidth)
    {
        var minimum = double.IsNaN(minWidth) || minWidth < 0 ? 0d : minWidth;
        // A maximum below the minimum collapses to the minimum, so Clamp never sees max < min.
        var maximum = double.IsNaN(maxWidth) || maxWidth < minimum ? minimum : maxWidth;
        return (minimum, maximum);
    }
}
