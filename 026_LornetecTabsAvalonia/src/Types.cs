/*
 * Defines the argument payloads that describe tab lifecycle events: closing, renaming, drag state
 * changes, tearing a tab off into a new window, and docking one or several tabs into another
 * control. Every value is fixed at construction and exposed read-only, except the closing cancel
 * flag. A small record also pairs a window with its tabs control.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;

namespace Lornetec.Tabs.Avalonia;

public class TabClosingEventArgs : EventArgs
{
    public TabClosingEventArgs(object item)
    {
        Item = item;
    }
    public object Item { get; }
    /// <summary>
    /// The only settable member, so an event handler can set it to flag that the close should be
    /// cancelled.
    /// </summary>
    public bool Cancel { get; set; }
}

public class TabTitleRenamedEventArgs : EventArgs
{
    public TabTitleRenamedEventArgs(string title)
    {
        Title = title;
    }

    public string Title { get; }
}

public class DragStateChangedEventArgs : EventArgs
{
    /// <summary>
    /// The current control is optional and stays null when the caller omits it, unlike the origin,
    /// which is always supplied.
    /// </summary>
    public DragStateChangedEventArgs(DragState oldState, DragState newState, object item, TabsControl origin, TabsControl? current = null)
    {
        OldState = oldState;
        NewState = newState;
        Item = item;
        Origin = origin;
        Current = current;
    }

    public DragState OldState { get; }
    public DragState NewState { get; }
    public object Item { get; }
    public TabsControl Origin { get; }
    public TabsControl? Current { get; }
}

public class TabTornOffEventArgs : EventArgs
{
    public TabTornOffEventArgs(object item, Window sourceWindow, Window newWindow)
    {
        Item = item;
        SourceWindow = sourceWindow;
        NewWindow = newWindow;
    }

    public object Item { get; }
    public Window SourceWindow { get; }
    public Window NewWindow { get; }
}

public class TabDockedIntoEventArgs : EventArgs
{
    /// <summary>
    /// The target index is stored as given, with no range check against the target control.
    /// </summary>
    public TabDockedIntoEventArgs(object item,  TabsControl source, TabsControl target, int targetIndex,
        Window sourceWindow, Window targetWindow)
    {
        Item = item;
        Source = source;
        Target = target;
        TargetIndex = targetIndex;
        SourceWindow = sourceWindow;
        TargetWindow = targetWindow;
    }

    public object Item { get; }
    public TabsControl Source { get; }
    public TabsControl Target { get; }
    public int TargetIndex { get; }
    public Window SourceWindow { get; }
    public Window TargetWindow { get; }
}

public class TabsDockedIntoEventArgs : EventArgs
{
    public TabsDockedIntoEventArgs(IReadOnlyList<object> items, TabsControl source, TabsControl target, int targetIndex,
        Window sourceWindow, Window targetWindow)
    {
        // The list reference is stored as passed, not copied, so later changes by the caller's
        // list are visible through Items.
        Items = items;
        Source = source;
        Target = target;
        TargetIndex = targetIndex;
        SourceWindow = sourceWindow;
        TargetWindow = targetWindow;
    }

    public IReadOnlyList<object> Items { get; }
    public TabsControl Source { get; }
    public TabsControl Target { get; }
    public int TargetIndex { get; }
    public Window SourceWindow { get; }
    public Window TargetWindow { get; }
}

public sealed record TabHostWindow(Window Window, TabsControl TabsControl);
