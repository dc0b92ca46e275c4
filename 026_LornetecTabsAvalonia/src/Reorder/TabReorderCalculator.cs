using System.Collections.Generic;

namespace Lornetec.Tabs.Avalonia.Reorder;

/// <summary>
/// Pure drop-index math for drag-to-reorder: given the horizontal slot
/// centers and the center of the dragged item, where does it belong?
/// </summary>
internal static class TabReorderCalculator
{
    /// <summary>
    /// The target index for the dragged item: walk toward the front while its
    /// center sits at or left of the previous item's center, toward the back
    /// while at or right of the next item's center, else stay put. Slot
    /// centers (not midpoint boundaries) are the crossing points — an item is
    /// "over" the neighbor once it passes the neighbor's middle.
    /// <code>
    /// ComputeTargetIndex([100, 200, 300], dragIndex: 0, draggedCenter: 230) == 1
    /// </code>
    /// </summary>
    public static int ComputeTargetIndex(IReadOnlyList<double> slotCenters, int dragIndex, double draggedCenter)
    {
        var targetIndex = dragIndex;
        // Only one of the two loops can advance, since moving left requires the center at or below
        // the previous slot and the two conditions cannot both hold for ascending centers.
        while (targetIndex > 0 && draggedCenter <= slotCenters[targetIndex - 1])
        {
            targetIndex--;
        }

        // With [100, 200, 300], drag index 0 and center 230, the step to 1 happens (230 >= 200)
        // but not to 2 (230 < 300).
        while (targetIndex < slotCenters.Count - 1 && draggedCenter >= slotCenters[targetIndex + 1])
        {
            targetIndex++;
        }

        return targetIndex;
    }
}
