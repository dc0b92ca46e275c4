// Stand-in for the Dragablz drag event arguments and handlers (the Dragablz package is not served).
using System;
using System.Windows;

namespace Dragablz;

public delegate void DragablzDragStartedEventHandler(object sender, DragablzDragStartedEventArgs e);

public delegate void DragablzDragCompletedEventHandler(object sender, DragablzDragCompletedEventArgs e);

public class DragablzItemEventArgs : RoutedEventArgs
{
    public DragablzItemEventArgs(RoutedEvent routedEvent, DragablzItem dragablzItem)
        : base(routedEvent)
    {
        DragablzItem = dragablzItem ?? throw new ArgumentNullException(nameof(dragablzItem));
    }

    public DragablzItem DragablzItem { get; }
}

public class DragablzDragStartedEventArgs : DragablzItemEventArgs
{
    public DragablzDragStartedEventArgs(RoutedEvent routedEvent, DragablzItem dragablzItem)
        : base(routedEvent, dragablzItem)
    {
    }
}

public class DragablzDragCompletedEventArgs : DragablzItemEventArgs
{
    public DragablzDragCompletedEventArgs(RoutedEvent routedEvent, DragablzItem dragablzItem)
        : base(routedEvent, dragablzItem)
    {
    }
}
