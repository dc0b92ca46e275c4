using Lornetec.Tabs.Avalonia.Platform;

namespace Lornetec.Tabs.Avalonia.Reorder;

/// <summary>
/// Puts a cancelled drag back where it began: the tab sits in its original slot and the
/// window it left is shown again. Its own unit precisely because cancel can arrive after the origin
/// closed — the one path that must not apply a restoration that cannot land.
/// </summary>
internal static class DragOriginRestore
{
    /// <param name="session">The drag being ended.</param>
    /// <param name="platform">The seam supplying window management.</param>
    public static RestoreOutcome Restore(DragSession session, ITabDragPlatform platform)
    {
        // Drop the target's live preview: the tab is headed straight back, so it must not linger in the
        // target’s strip meanwhile.
        session.Target?.EndDropPreview();
        // A target other than the origin had its selection moved by the adopt; the origin's own
        // selection is restored further down instead.
        if (session.Target is { } target && !ReferenceEquals(target, session.Origin))
        {
            target.SelectedItem = session.TargetPriorSelection;
        }

        // The origin is gone and said so by disposing: applying a
        // restoration now would target a window that no longer exists, so the drag is completed
        // rather than left in limbo.
        if (session.OriginClosed)
        {
            // Nothing below runs: no window restore, no list surgery, no reselection on the closed
            // origin.
            return RestoreOutcome.ForceCommitted;
        }

        // The source filled its window without reserving space, so the tab was dragged out in place
        // (carrier == origin): the window simply goes back to where it was when the drag began.
        if (session.CarrierIsOrigin && (session.CarrierWindow ?? session.OriginWindow) is { } window)
        {
            // Runs before the origin-list check, so the window is put back even when the origin
            // has no list.
            RestoreWindow(session, platform, window);
        }

        var originList = session.Origin.ItemsSource;
        if (originList is null)
        {
            // With no list the tab cannot be put back, and the origin's selection and activation
            // are left as they are.
            return RestoreOutcome.None;
        }

        if (!session.CarrierIsOrigin)
        {
            // The tab left its source for a carrier, so it is removed from every other list it entered
            // and returns to its origin list at its original index.
            Remove(session.CarrierTabs?.ItemsSource, session.Item);
            // Removal is by identity lookup, so a list that never received the tab is left
            // untouched.
            Remove(session.Target?.ItemsSource, session.Item);
            if (session.CarrierWindow is { } carrier)
            {
                // The carrier is closed before the tab re-enters its origin, so the tab never
                // shows in two windows at once.
                platform.FollowWindows.Close(carrier);
            }

            // FromLimbo skips the insert when the tab is already back in the origin, so this is
            // harmless if the carrier path never detached it.
            TabDetach.FromLimbo(originList, session.OriginIndex, session.Item);
        }

        // Runs on both carrier paths; after a carrier-is-origin drag the tab never left, so only
        // the selection needs restoring.
        session.Origin.SelectedItem = session.OriginSelection;
        if (session.OriginWindow is { IsVisible: true } originWindow)
        {
            // A hidden origin window is left hidden rather than brought forward.
            platform.Windows.Activate(originWindow);
        }

        return RestoreOutcome.Restored;
    }

    private static void RestoreWindow(DragSession session, ITabDragPlatform platform, global::Avalonia.Controls.Window window)
    {
        // Maximised wins over a saved position; the position is only applied to a normal or
        // minimised window.
        if (session.OriginWindowState == global::Avalonia.Controls.WindowState.Maximized)
        {
            // A maximised window sits at the work-area origin, never where the press of the drag put it.
            window.WindowState = global::Avalonia.Controls.WindowState.Maximized;
        }
        else if (session.OriginWindowPosition is { } position)
        {
            platform.Positioner.MoveTo(window, position);
        }
    }

    private static void Remove(System.Collections.IList? list, object? item)
    {
        // A null list yields -1, so an absent strip is treated as not containing the tab.
        var index = list?.IndexOf(item) ?? -1;
        if (index >= 0)
        {
            list!.RemoveAt(index);
        }
    }
}
