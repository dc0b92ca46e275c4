using System;
using System.Collections.Generic;

namespace Lornetec.Tabs.Avalonia.Reorder;

/// <summary>
/// Pure gap-affordance math for drag-to-reorder: given the strip's
/// <b>laid-out slot centers</b> (packed layout, one per tab) and the cursor's X
/// within the strip, work out where a dragged tab would be inserted — the
/// "before slot i" metaphor. Index <c>0</c> means "dropped before the first
/// tab", <c>Count</c> means "after the last".
/// </summary>
internal static class TabDropCalculator
{
    /// <summary>
    /// The raw gap index for the cursor X: the first boundary whose center is
    /// at or beyond the cursor, else <c>Count</c>.
    /// <code>
    /// ComputeInsertIndex([100, 200, 300], 150) == 1   // dropped before tab #1
    /// ComputeInsertIndex([100, 200, 300], 350) == 3   // past the last boundary
    /// </code>
    /// </summary>
    public static int ComputeInsertIndex(IReadOnlyList<double> slotCenters, double cursorX)
    {
        // The scan assumes the centers ascend left to right; the first center at or past the
        // cursor wins, so a cursor exactly on a center lands before that slot.
        for (var index = 0; index < slotCenters.Count; index++)
        {
            if (cursorX <= slotCenters[index])
            {
                return index;
            }
        }

        // An empty list always yields 0 here, so a drop on an empty strip inserts at the front.
        return slotCenters.Count;
    }

    /// <summary>
    /// <see cref="ComputeInsertIndex"/> with hysteresis against shaking: a
    /// cursor oscillating a few px across a slot center would otherwise flip
    /// the index on every tick.
    ///
    /// <para>Two mechanisms, together:</para>
    /// <list type="bullet">
    ///   <item><description>
    ///     <b>Own-slot retention:</b> while the raw index equals
    ///     <paramref name="currentIndex"/> (or the current index is out of
    ///     range), the raw index is returned.
    ///   </description></item>
    ///   <item><description>
    ///     <b>Dead zone:</b> leaving to a <i>lower</i> index requires the
    ///     cursor to retreat <paramref name="deadZone"/> px past the center
    ///     below the current gap; a <i>higher</i> index requires advancing
    ///     that far past the center above it. Until then the current index
    ///     is kept.
    ///   </description></item>
    /// </list>
    ///
    /// <para>
    /// <b>Travel limits:</b> when moving toward a lower index with
    /// <paramref name="atTravelFloor"/> set, or toward a higher index with
    /// <paramref name="atTravelCeiling"/> set, the dead zone is skipped and
    /// the raw index is returned at once.
    /// </para>
    /// </summary>
    public static int DeadZonedIndex(
        IReadOnlyList<double> slotCenters,
        double cursorX,
        int currentIndex,
        bool atTravelFloor = false,
        bool atTravelCeiling = false,
        double deadZone = 6)
    {
        var raw = ComputeInsertIndex(slotCenters, cursorX);
        // A current index outside 0..Count has no neighbouring centers to test against, so the raw
        // index is taken as is.
        if (currentIndex < 0 || currentIndex > slotCenters.Count || raw == currentIndex)
        {
            return raw;
        }

        // The flag checked depends on direction: a lower raw index consults the floor, a higher
        // one the ceiling.
        if (raw < currentIndex ? atTravelFloor : atTravelCeiling)
        {
            return raw;
        }

        // Moving right must clear the center at [currentIndex]; moving left
        // must clear the center at [currentIndex - 1], each by the dead zone.
        var leaves = raw > currentIndex
            ? cursorX > slotCenters[currentIndex] + deadZone
            : cursorX < slotCenters[currentIndex - 1] - deadZone;
        // With centers [100, 200, 300], current 1 and dead zone 6, a cursor at 205 gives raw 2 but
        // stays 1 until it passes 206.
        return leaves ? raw : currentIndex;
    }
}
