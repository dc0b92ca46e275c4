using System;
using Avalonia;

namespace Lornetec.Tabs.Avalonia.Reorder;

/// <summary>
/// Pure decision for whether a tab drag leaves the strip: pulling the pointer
/// vertically beyond the strip tears tabs off, and a lone tab pushed past the
/// strip's horizontal clamp moves its window instead.
/// </summary>
internal static class TearOffGesture
{
    public static TearOffDecision Evaluate(
        Point localPointer,
        Rect stripBounds,
        double margin,
        int itemCount,
        double clampOvershoot = 0)
    {
        var y = localPointer.Y;
        if (y < stripBounds.Top - margin || y > stripBounds.Bottom + margin)
        {
            // Leaving the strip vertically with one tab or none moves the window, because tearing
            // off the only tab would leave an empty source window.
            return itemCount <= 1 ? TearOffDecision.MoveWindowSingle : TearOffDecision.TearOffMulti;
        }

        // A single tab dragged more than 8 px past the clamp moves the window.
        return itemCount == 1 && Math.Abs(clampOvershoot) > 8
            ? TearOffDecision.MoveWindowSingle
            : TearOffDecision.None;
    }
}
