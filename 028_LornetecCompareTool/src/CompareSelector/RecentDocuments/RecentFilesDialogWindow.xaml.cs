/*
 * Code-behind for the recent-files dialog window. It closes itself when the view model sends the
 * close message, and it turns left-button releases on the tile list into tile activations on the
 * view model.
 */
using CommunityToolkit.Mvvm.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Lornetec.CompareTool.CompareSelector.RecentDocuments;

public class CloseRecentFilesDialogWindowMessage
{
}

public partial class RecentFilesDialogWindow : LornetecWindowBase
{
    public RecentFilesDialogWindow()
    {
        InitializeComponent();
        // The registration uses the shared default messenger, so every open instance of this
        // window closes on each close message.
        WeakReferenceMessenger.Default.Register<CloseRecentFilesDialogWindowMessage>(this, (a, b) => { this.Close(); });
    }

    /// <summary>
    /// A click that lands outside a ListBoxItem, or a DataContext of another type, is ignored and
    /// left unhandled.
    /// </summary>
    private void OnTileListBoxPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (sender is not ListBox)
            return;

        if (e.OriginalSource is not DependencyObject depObj)
            return;

        // Walk up the visual tree to find the enclosing ListBoxItem
        var item = FindAncestor<ListBoxItem>(depObj);
        if (item?.DataContext is not RecentFileViewModel tile)
            return;

        if (DataContext is not RecentFilesDialogViewModel vm)
            return;

        vm.OnTileActivated(tile);
        e.Handled = true;
    }

    /// <summary>
    /// Returns the starting element if it is already a T, and returns null if the walk reaches the
    /// root without a match.
    /// </summary>
    private static T? FindAncestor<T>(DependencyObject? current)
        where T : DependencyObject
    {
        while (current != null)
        {
            if (current is T match)
                return match;

            current = VisualTreeHelper.GetParent(current);
        }

        return null;
    }
}
