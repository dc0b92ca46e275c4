using Avalonia;
using Lornetec.Tabs.Avalonia.Platform;
using AvaloniaWindow = Avalonia.Controls.Window;

namespace Lornetec.Tabs.Avalonia.Reorder;

/// <summary>The carrier a drag created: its strip, its window and where in it the drag grabbed.</summary>
internal sealed record CarrierHandle(TabsControl Tabs, AvaloniaWindow Window, Point GrabOffset);

/// <summary>
/// Creating, announcing and dissolving the carrier — its own unit beside <see cref="TabDetach"/>, which
/// owns limbo.
/// </summary>
internal static class TabCarrier
{
    /// <summary>
    /// The fallback carrier: a new window with a fresh recipe —
    /// exactly like a tear-off, so the window is a real host and a drag onto its desktop has somewhere
    /// to land — following the pointer with the tab grabbed at its grab offset.
    /// </summary>
    /// <param name="source">The origin of the drag.</param>
    /// <param name="sourceWindow">The window the tab left.</param>
    /// <param name="item">The tab being carried.</param>
    /// <param name="presenter">The platform seam showing the carrier window.</param>
    /// <param name="placement">The source's declared carrier placement, or <c>null</c> for the controller's centered/cascaded fallback.</param>
    /// <returns>the fresh recipe — its <see cref="TabsControl"/>, its window — and the grab offset within it; null when the source has no window factory or the new strip has no list.</returns>
    public static CarrierHandle? Create(TabsControl source, AvaloniaWindow? sourceWindow, object item,
        IFollowWindowPresenter presenter, CarrierPlacement? placement)
    {
        // Without a window factory there is no carrier, and the caller keeps the tab where it is.
        if (source.WindowFactory is null)
        {
            return null;
        }

        var host = source.WindowFactory.CreateHost(source.Partition);
        var list = host.TabsControl.ItemsSource;
        if (list is null)
        {
            return null;
        }

        // The tab is added before the window is shown, so the carrier never appears empty.
        list.Add(item);
        host.TabsControl.SelectedItem = item;
        // Only fills in a missing partition; one the host chose itself is kept.
        host.TabsControl.Partition ??= source.Partition;
        // The presenter decides where in the shown window the pointer holds it, and that offset is
        // returned.
        var grabOffset = presenter.Show(host.Window, host.TabsControl, placement);
        return new CarrierHandle(host.TabsControl, host.Window, grabOffset);
    }

    /// <summary>
    /// Only the immediate tear-off path calls
    /// this, once the factory-fresh carrier is actually shown.
    /// </summary>
    public static void AnnounceTornOff(TabsControl source, AvaloniaWindow? sourceWindow, object item,
        AvaloniaWindow carrierWindow) =>
        source.RaiseTabTornOff(new TabTornOffEventArgs(item, sourceWindow, carrierWindow));

    /// <summary>
    /// Dissolves the carrier: the tab is removed from the carrier's strip and the carrier window is
    /// released quietly.
    /// </summary>
    /// <param name="presenter">The platform seam closing the carrier.</param>
    /// <param name="tabs">The dissolving carrier's strip, or <c>null</c> once its window is gone.</param>
    /// <param name="window">The carrier window to release.</param>
    /// <param name="item">The tab to remove, or <c>null</c> when the carrier holds nothing.</param>
    public static void Dissolve(IFollowWindowPresenter presenter, TabsControl? tabs, AvaloniaWindow window, object? item)
    {
        // The item is removed only if still present, so a tab already moved elsewhere is not
        // disturbed.
        if (item is not null && tabs?.ItemsSource is { } list && list.IndexOf(item) is { } index and >= 0)
        {
            list.RemoveAt(index);
        }

        // The window is closed even when there was nothing to remove.
        presenter.Close(window);
    }
}
