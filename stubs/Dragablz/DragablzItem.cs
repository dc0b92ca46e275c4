// Stand-in for Dragablz.DragablzItem (the Dragablz package is not served): a tab header container with the
// package's drag started/completed routed events.
using System.Windows;
using System.Windows.Controls;

namespace Dragablz;

public class DragablzItem : ContentControl
{
    public static readonly RoutedEvent DragStarted = EventManager.RegisterRoutedEvent(
        "DragStarted", RoutingStrategy.Bubble, typeof(DragablzDragStartedEventHandler), typeof(DragablzItem));

    public static readonly RoutedEvent DragCompleted = EventManager.RegisterRoutedEvent(
        "DragCompleted", RoutingStrategy.Bubble, typeof(DragablzDragCompletedEventHandler), typeof(DragablzItem));
}
