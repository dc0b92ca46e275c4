/*
 * A list box whose selection can be reset from code to one item, with the shift-click range anchor
 * moved onto that item.
 */
using System.Linq;
using System.Windows.Controls;

namespace Lornetec.CompareTool.CompareSelector.RecentDocuments;

public class RecentFilesListBox : ListBox
{
    internal void SelectOnlyAndUpdateRangeAnchor(object item)
    {
        if (!Items.Contains(item)) return;

        SelectedItems.Clear();
        SelectedItem = item;
        if (ItemContainerGenerator.ContainerFromItem(item) is ListBoxItem) AnchorItem = item;
    }
}
