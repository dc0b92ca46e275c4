using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Lornetec.Tabs.Avalonia.Platform;
using Lornetec.Tabs.Avalonia.Reorder;
#if AVALONIA_WIN32 || AVALONIA_X11 || AVALONIA_MACOS || AVALONIA_BROWSER
using Lornetec.Tabs.Avalonia.Platform.Native;
#endif

namespace Lornetec.Tabs.Avalonia.Controls
{
    /// <summary>
    /// Slot-dispatch geometry over a <c>HorizontalSlotStripPanel</c>. Every slot query
    /// divides its index by <see cref="ScrollPeriod"/> and selects the instance whose horizontal
    /// lane scroll sits at that phase. Phase zero is the real instance — the one every
    /// single-instance consumer sees, and active whenever nothing scrolls. Phase greater than
    /// zero is only ever a ghost at an <c>n·scrollOv</c> lane shift inside the panel's
    /// horizontal overflow. Each ghost class reads the real instance's measured extent at
    /// query time, so no width is cached anywhere in this surface: every element sizes from
    /// its measured metric and the stale-metric defect is structurally absent.
    ///
    /// The hot paths gate on <see cref="HasShiftedPhases"/> — the rare state where any
    /// instance strays from lane zero and pairwise slot offsets can change — and fall through
    /// to the original single-instance formulas otherwise.
    /// </summary>
    internal interface ITabSlotGeometry
    {
        int Count { get; }
        double SlotCenter(int index);
        double SlotWidth(int index);
        double SlotCurrentX(int index);
        double PreferredIncomingWidth(int count);
        int InsertIndexAt(double localX, bool atTravelFloor = false, bool atTravelCeiling = false);
        void SetDragged(int index, double offsetX, int targetIndex);
        void SetGap(int index, double width);
        void ClearDragVisuals(bool seedArrival);
    }
}
