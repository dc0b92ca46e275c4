using Avalonia;
using Lornetec.Tabs.Avalonia.Platform;
using AvaloniaWindow = Avalonia.Controls.Window;
using AvaloniaWindowState = Avalonia.Controls.WindowState;

namespace Lornetec.Tabs.Avalonia.Reorder;

/// <summary>
/// State of one in-flight drag, held by the controller from press to <see cref="TabDragEvents.Ended"/>.
/// </summary>
internal sealed class DragSession
{
    /// <summary>Where live ordering resolves the tab's position — <c>-1</c> until the first move ticks below its threshold.</summary>
    public int InsertIndex { get; set; } = -1;

    /// <summary>Begins a drag of <paramref name="item"/> grabbed at <paramref name="originIndex"/> in <paramref name="origin"/>.</summary>
    /// <param name="origin">Where the drag began; retained until the drop resolves.</param>
    /// <param name="originWindow">The window grabbed, or <c>null</c> when the origin is not hosted.</param>
    /// <param name="item">The tab being dragged.</param>
    /// <param name="originIndex">The tab's index when the drag began.</param>
    /// <param name="originSelection">The origin's selection when the drag began, restored on cancel.</param>
    public DragSession(TabsControl origin, AvaloniaWindow? originWindow, object? item, int originIndex,
        object? originSelection)
    {
        // Origin facts are fixed at press; carrier and target fields are filled in later as the
        // drag progresses.
        Origin = origin;
        OriginWindow = originWindow;
        Item = item;
        OriginIndex = originIndex;
        OriginSelection = originSelection;
    }

    /// <summary>Where the drag began; retained until the drop resolves.</summary>
    public TabsControl Origin { get; }

    /// <summary>The window the tab was grabbed from, or <c>null</c> when the origin is not hosted.</summary>
    public AvaloniaWindow? OriginWindow { get; }

    /// <summary>The tab being dragged.</summary>
    public object? Item { get; }

    /// <summary>The tab's index in the origin when the drag began.</summary>
    public int OriginIndex { get; }

    /// <summary>The origin's selection when the drag began (restored on cancel).</summary>
    public object? OriginSelection { get; }

    /// <summary><c>true</c> once the origin's last tab has left and the origin reported closing.</summary>
    public bool OriginClosed { get; set; }

    /// <summary>The tab sits in no list — detached mid-drive and not yet landed.</summary>
    public bool InLimbo { get; set; }

    // The carrier — a carrier window, or the origin window itself when the origin fills its window.

    /// <summary>The window carrying the tab, or <c>null</c> while it never left its place.</summary>
    public AvaloniaWindow? CarrierWindow { get; set; }

    /// <summary><c>true</c> while the carrier window is withheld from display (off-screen or held for the ghost).</summary>
    public bool CarrierHidden { get; set; }

    /// <summary>The <see cref="TabsControl"/> the carrier actually mounted into — <see cref="Origin"/> when the origin fills its window.</summary>
    public TabsControl? CarrierTabs { get; set; }

    /// <summary><c>true</c> when the origin itself fills its window, so the origin window is the carrier (MVP-scope).</summary>
    public bool CarrierIsOrigin { get; set; }

    /// <summary>
    /// Where on the carrier the drag had grabbed it when the carrier came into being.
    /// </summary>
    public Point GrabOffset { get; set; }

    /// <summary>
    /// Where on the tab the drag had grabbed it: restoration
    /// returns the tab to its own strip, so what is grabbed is located against its slot.
    /// </summary>
    public Point TabGrabOffset { get; set; }

    /// <summary>The origin window's position when the drag began (for restoration).</summary>
    public PixelPoint? OriginWindowPosition { get; set; }

    /// <summary>The origin window's state when the drag began (for restoration).</summary>
    public AvaloniaWindowState OriginWindowState { get; set; }

    /// <summary>
    /// The screen point the carrier is presented at — moved straight to the arranged release while one is shown,
    /// held as a mere placement while it is not.
    /// </summary>
    public PixelPoint? ScreenPoint { get; set; }

    // The target — the strip the pointer is over, at most one.

    /// <summary>The strip the pointer is over, or <c>null</c> while it is over none.</summary>
    public TabsControl? Target { get; set; }

    /// <summary>The window of <see cref="Target"/>, or <c>null</c> for a window-less strip.</summary>
    public AvaloniaWindow? TargetWindow { get; set; }

    /// <summary>The target strip's selection before the current adopt — restored if the drag is cancelled.</summary>
    public object? TargetPriorSelection { get; set; }

    // Live ordering.

    /// <summary>The dragged tab's index at the strip the carrier most recently bound to.</summary>
    public int DragIndex { get; set; }

    /// <summary>The target slot of the reorder.</summary>
    public int ReorderTargetIndex { get; set; }
}
