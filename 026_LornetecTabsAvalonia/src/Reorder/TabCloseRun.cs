namespace Lornetec.Tabs.Avalonia.Reorder;

// The arrange run holds the available width fixed while a run of consecutive closes plays (closing the rightmost
// releases the width immediately); DetachCompensation prices a closing middle tab's width out of the reflow.
/// <summary>Fixes the available width across a run of consecutive closes and prices the lone close's width out of the reflow.</summary>
internal struct TabCloseRun
{
    /// <summary>
    /// Half a pixel, so layout rounding still counts as the extent being unchanged.
    /// </summary>
    private const double RestingEdgeTolerance = 0.5;

    /// <summary>True while a close run is active, so consecutive closes share one fixed available width.</summary>
    public bool IsActive { get; private set; }

    /// <summary>The available width held fixed across the run, or 0 when no run is active.</summary>
    public double AvailableWidth { get; private set; }

    /// <summary>The pinned container extent held fixed for the lone-close path, or 0 when none is held.</summary>
    public double HeldExtent { get; private set; }

    /// <summary>Begins a run or extends the active one.</summary>
    /// <param name="removedIndex">The closed tab's index before it left.</param>
    /// <param name="count">Tabs still in the strip after the close.</param>
    /// <param name="lastTabRight">The measured right edge of the last remaining tab.</param>
    /// <param name="removedWidth">The closed tab's measured width.</param>
    /// <param name="measuredWidth">The horizontal ScrollViewer viewport width, recorded on the run's start.</param>
    /// <param name="extent">The pinned container extent, recorded on the run's start.</param>
    public void Begin(int removedIndex, int count, double lastTabRight, double removedWidth, double measuredWidth,
        double extent)
    {
        // Width and extent are captured only on the first close of a run; later closes adjust the
        // held values.
        if (!IsActive)
        {
            AvailableWidth = measuredWidth;
            HeldExtent = extent;
            IsActive = true;
        }

        // Example: last tab ends at 600 and a 120 wide middle tab closes, so the width becomes
        // 480.
        if (count > 1 && removedIndex != count - 1)
        {
            // A middle/leading close opens a gap at the measured last-tab edge that
            // collapses to removedWidth, so that is the movement available width.
            AvailableWidth = lastTabRight - removedWidth;
            return;
        }

        // Add/remove container lifecycle shifts the pinned extent when there's overflow
        // but leaves it when the strip fits. Reduce HeldExtent by removedWidth only
        // when it was still at the last-add value; preserve it after the overflow release.
        if (Math.Abs(HeldExtent - extent) <= RestingEdgeTolerance)
        {
            // Clamped at zero so repeated trailing closes never hold a negative extent.
            HeldExtent = Math.Max(0, HeldExtent - removedWidth);
        }
    }

    /// <summary>Clears the run so the next close starts a fresh one.</summary>
    public void End()
    {
        IsActive = false;
        AvailableWidth = 0;
        HeldExtent = 0;
    }
}
