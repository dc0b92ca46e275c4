// Stand-in for Dragablz.DragablzItemsControl (the Dragablz package is not served): the items control of the
// tab header strip; its item containers are DragablzItems.
using System.Windows;
using System.Windows.Controls;

namespace Dragablz;

public class DragablzItemsControl : ItemsControl
{
    protected override bool IsItemItsOwnContainerOverride(object item) => item is DragablzItem;

    protected override DependencyObject GetContainerForItemOverride() => new DragablzItem();
}
