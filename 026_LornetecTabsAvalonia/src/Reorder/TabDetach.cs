using Lornetec.Tabs.Avalonia.Platform;
using AvaloniaWindow = Avalonia.Controls.Window;

namespace Lornetec.Tabs.Avalonia.Reorder;

/// <summary>
/// Limbo: the dragged tab lives in no observable list between detach and landing.
/// Detaching from a bound source and attaching back are the same model-layer ritual as
/// the live move — one rule (<see cref="TabTransfer"/>) serves all three paths.
/// </summary>
internal static class TabDetach
{
    /// <summary>
    /// Detaches the grabbed tab, so the dragged tab sits in no observable list between detach and
    /// landing. When the detached tab was selected, the source selects its
    /// neighbour. Returns the selection the origin had right now, so a cancel can
    /// restore it exactly — whether to do so is the caller's to decide.
    /// </summary>
    /// <param name="source">The origin the tab leaves.</param>
    /// <param name="item">The tab to detach.</param>
    /// <param name="index">The tab's index in the origin.</param>
    /// <returns>The origin's selection before anything moved.</returns>
    public static object? ToLimbo(TabsControl source, object? item, int index)
    {
        // Read before detaching, because after removal the selection may already point at
        // something else.
        var wasSelected = Equals(source.SelectedItem, item);
        var selection = source.SelectedItem;
        // An out-of-range index or missing list leaves everything in place and still returns the
        // selection.
        if (source.ItemsSource is not { } list || index < 0 || index >= list.Count)
        {
            return selection;
        }

        TabTransfer.Detach(list, index);
        if (wasSelected)
        {
            // The neighbour is picked from the list after removal, using the index the tab had.
            source.SelectedItem = TabSelection.NeighborAfterRemoval(list, index);
        }

        return selection;
    }

    /// <summary>
    /// Returns the limbo tab to its origin: the origin's selection is restored by the
    /// caller afterwards, so nothing is retargeted here. The index is
    /// clamped because the origin list may have changed while the tab was away.
    /// </summary>
    /// <param name="origin">The origin's list, mounted through its host's <see cref="TabsControl"/>.</param>
    /// <param name="index">The tab's index when the drag began.</param>
    /// <param name="item">The tab returning home.</param>
    public static void FromLimbo(System.Collections.IList origin, int index, object? item)
    {
        // A tab already back in the origin is not inserted twice.
        if (origin.IndexOf(item) >= 0)
        {
            return;
        }

        // Example: origin index 5 with only 3 tabs left appends at 3.
        TabTransfer.RestoreTo(origin, Math.Clamp(index, 0, origin.Count), item);
    }

    /// <summary>
    /// When the origin's list has been emptied, asks its window factory what to do and closes the
    /// window if the answer is to close it. Returns true once the window
    /// was closed.
    /// </summary>
    /// <param name="source">The detached source.</param>
    /// <param name="sourceWindow">The window it was hosted in.</param>
    public static bool CloseEmptiedOrigin(TabsControl source, AvaloniaWindow? sourceWindow)
    {
        if (source.ItemsSource is not { } sourceList || !TabTransfer.IsEmptied(sourceList))
        {
            return false;
        }

        // A null factory counts as not closing, so the window stays open.
        if (source.WindowFactory?.OnEmptied(source, sourceWindow) != EmptiedResponse.CloseWindow)
        {
            return false;
        }

        // Only reached with a factory that answered CloseWindow; the window must then be non-null.
        sourceWindow!.Close();
        return true;
    }
}
