using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.VisualTree;

namespace Lornetec.Tabs.Avalonia.Reorder;

/// <summary>
/// Process-wide registry of every attached strip, used for cross-window drop
/// targeting: live, hit-testable screen rects carrying their window's
/// activation order, queried in device pixels by the drag host. Each strip
/// contributes its own rect and, when present, its owner's
/// <see cref="TabsControl.DockZone"/>. Only strips sharing the dragging
/// host's <see cref="TabsControl.Partition"/> count; queries take one
/// snapshot of the entries under a lock.
/// </summary>
internal static class TabStripRegistry
{
    private static readonly object Gate = new();
    private static readonly List<Entry> Entries = [];
    /// <summary>
    /// Increments only under Gate; its value is both the registration order and the recency rank
    /// used to break ties.
    /// </summary>
    private static long _activationCounter;

    public static void Register(TabsControl tabs, ListBox strip, Window window)
    {
        lock (Gate)
        {
            // Registering the same strip twice is a no-op, which keeps window events from being
            // subscribed twice.
            foreach (var existing in Entries)
            {
                if (ReferenceEquals(existing.Strip, strip))
                {
                    return;
                }
            }

            var entry = new Entry(tabs, strip, window, ++_activationCounter);
            // Recency follows window activation, so the most recently
            // activated window wins ties between overlapping strips.
            entry.OnActivated = (_, _) =>
            {
                lock (Gate)
                {
                    entry.ActivationOrder = ++_activationCounter;
                }
            };
            entry.OnClosed = (_, _) =>
            {
                // Closing the window removes the entry and its handlers, so a closed window is
                // never offered as a target.
                Unregister(strip);
            };
            window.Activated += entry.OnActivated;
            window.Closed += entry.OnClosed;
            Entries.Add(entry);
        }
    }

    public static void Unregister(ListBox strip)
    {
        lock (Gate)
        {
            for (var index = 0; index < Entries.Count; index++)
            {
                if (ReferenceEquals(Entries[index].Strip, strip))
                {
                    // Handlers are removed before the entry is dropped, so the window does not
                    // keep calling back into a removed entry.
                    Detach(Entries[index]);
                    Entries.RemoveAt(index);
                    return;
                }
            }
        }
    }

    /// <summary>Test isolation: drops all entries and their window wiring.</summary>
    public static void Reset()
    {
        lock (Gate)
        {
            foreach (var entry in Entries)
            {
                Detach(entry);
            }

            Entries.Clear();
        }
    }

    private static void Detach(Entry entry)
    {
        entry.Window.Activated -= entry.OnActivated;
        entry.Window.Closed -= entry.OnClosed;
    }

    /// <summary>
    /// The tab control whose strip (or dock zone) lies under a screen point in
    /// device pixels, skipping the excluded window, other partitions and
    /// hidden or minimized windows; <c>null</c> when none does.
    /// </summary>
    public static TabsControl? Query(
        string partition,
        Window? exclude,
        double screenX,
        double screenY,
        double inset = 0)
    {
        Entry[] snapshot;
        lock (Gate)
        {
            // Hit testing and screen mapping run outside the lock on this copy; entries added or
            // removed during the query do not affect it.
            snapshot = Entries.ToArray();
        }

        // candidates and owners are parallel lists, and the index the resolver returns must map
        // onto both.
        var candidates = new List<DropCandidate>(snapshot.Length);
        var owners = new List<TabsControl>(snapshot.Length);
        foreach (var entry in snapshot)
        {
            // Partition comparison is ordinal, so it is case-sensitive.
            if (ReferenceEquals(entry.Window, exclude)
                || !string.Equals(entry.Tabs.Partition, partition, StringComparison.Ordinal)
                || !entry.Window.IsVisible
                || entry.Window.WindowState == WindowState.Minimized)
            {
                continue;
            }

            if (IsHitTestable(entry.Strip) && TryRect(entry.Strip, inset, entry.ActivationOrder, out var rect))
            {
                candidates.Add(rect);
                owners.Add(entry.Tabs);
            }

            // The owner's dock zone is a drop region of the same window.
            var zone = entry.Tabs.DockZone;
            if (zone is not null && IsHitTestable(zone)
                && ReferenceEquals(TopLevel.GetTopLevel(zone), entry.Window)
                && TryRect(zone, inset, entry.ActivationOrder, out var zoneRect))
            {
                candidates.Add(zoneRect);
                owners.Add(entry.Tabs);
            }
        }

        // A negative index means no rect contains the point.
        var index = DropTargetResolver.Resolve(screenX, screenY, candidates);
        return index >= 0 ? owners[index] : null;
    }

    private static bool IsHitTestable(Visual visual)
    {
        // A visual with no visual root is detached, so PointToScreen would not give meaningful
        // screen positions for it.
        return visual.IsVisible && visual.GetVisualRoot() is not null;
    }

    private static bool TryRect(Visual visual, double inset, long activationOrder, out DropCandidate candidate)
    {
        var topLeft = visual.PointToScreen(new Point(0, 0));
        var bottomRight = visual.PointToScreen(new Point(visual.Bounds.Width, visual.Bounds.Height));
        // The inset shrinks every side, so a 100 px wide rect with inset 10 tests only the inner
        // 80 px.
        var width = bottomRight.X - topLeft.X - (2 * inset);
        var height = bottomRight.Y - topLeft.Y - (2 * inset);
        // A rect shrunk to nothing by the inset is dropped rather than added with a negative size.
        if (width <= 0 || height <= 0)
        {
            candidate = default;
            return false;
        }

        candidate = new DropCandidate(topLeft.X + inset, topLeft.Y + inset, width, height, activationOrder);
        return true;
    }

    private sealed class Entry
    {
        public Entry(TabsControl tabs, ListBox strip, Window window, long activationOrder)
        {
            Tabs = tabs;
            Strip = strip;
            Window = window;
            ActivationOrder = activationOrder;
        }

        public TabsControl Tabs { get; }

        public ListBox Strip { get; }

        public Window Window { get; }

        public long ActivationOrder { get; set; }

        public EventHandler? OnActivated { get; set; }

        public EventHandler? OnClosed { get; set; }
    }
}
