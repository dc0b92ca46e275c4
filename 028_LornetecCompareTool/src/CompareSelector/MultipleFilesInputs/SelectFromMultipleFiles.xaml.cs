/*
 * Code-behind for the older/newer pick window: it closes itself when the view model sends the
 * close message, and routes mouse-up clicks from the two lists to SelectOlder or SelectNewer on
 * the view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using Lornetec.CompareTool.CustomControls;
using Lornetec.Utilities.NetFramework.Extensions;

namespace Lornetec.CompareTool.CompareSelector.MultipleFilesInputs
{
    public partial class SelectFromMultipleFiles : LornetecWindowBase
    {
        public SelectFromMultipleFiles()
        {
            InitializeComponent();
            // The message carries no target, so every registered window of this type closes when
            // Submit or Cancel sends it. The messenger holds the window only weakly.
            WeakReferenceMessenger.Default.Register<CloseSelectFromMultipleFilesWindowMessage>(this, (_, _) => Close());
        }

        /// <summary>
        /// Clicks outside any row, or while the DataContext is not the pair view model, leave the
        /// event unhandled and change nothing.
        /// </summary>
        private void List_OnMouseUp_Older(object sender, MouseButtonEventArgs e)
        {
            if (GetListBoxItem(sender, e) is not {} item)
            {
                return;
            }

            if (DataContext is SelectFromMultipleFilesViewModel model)
            {
                model.SelectOlder(item);
                e.Handled = true;
            }
        }

        private void List_OnMouseUp_Newer(object sender, MouseButtonEventArgs e)
        {
            if (GetListBoxItem(sender, e) is not {} item)
            {
                return;
            }

            if (DataContext is SelectFromMultipleFilesViewModel model)
            {
                model.SelectNewer(item);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Walks up from the element actually clicked to its ListBoxItem container and maps that
        /// container back to its data item. Returns null when the sender is not a ListBox, no
        /// container encloses the click, or the item is not a MultiSelectItem.
        /// </summary>
        private static MultiSelectItem? GetListBoxItem(object a, MouseButtonEventArgs e)
        {
            if (a is not ListBox list || e.OriginalSource is not DependencyObject source)
            {
                return null;
            }

            var item = source.FindAncestor<ListBoxItem>();

            return item == null ? null : list.ItemContainerGenerator.ItemFromContainer(item) as MultiSelectItem;
        }
    }
}
