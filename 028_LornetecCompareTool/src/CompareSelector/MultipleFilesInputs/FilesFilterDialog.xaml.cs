/*
 * A dialog window that closes itself when a CloseFilesFilterDialogMessage is sent and turns mouse
 * presses on list entries into selection toggles on its view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using Lornetec.CompareTool.CustomControls;

namespace Lornetec.CompareTool.CompareSelector.MultipleFilesInputs;

public partial class FilesFilterDialog : LornetecWindowBase
{
    public FilesFilterDialog()
    {
        InitializeComponent();
        // The view model can close the window by message, without holding a reference to it.
        WeakReferenceMessenger.Default.Register<CloseFilesFilterDialogMessage>(this, (_, _) => Close());
    }

    private void MouseDown(object sender, MouseButtonEventArgs e)
    {
        var item = FindItem(sender, e);
        if (item == null)
            return;

        if (DataContext is FilesFilterDialogViewModel viewModel)
        {
            viewModel.ToggleSelection(item);
            e.Handled = true;
        }
    }

    private static MultiSelectItem? FindItem(object? sa, MouseButtonEventArgs e)
    {
        if (sa is not ListBox listBox)
            return null;

        // Walks up to the enclosing ListBoxItem, so clicks on nested content still resolve.
        if (e.OriginalSource is not DependencyObject src
            || src.FindAncestor<ListBoxItem>() is not { } listItem)
            return null;

        return listBox.ItemContainerGenerator.ItemFromContainer(listItem) as MultiSelectItem;
    }
}
