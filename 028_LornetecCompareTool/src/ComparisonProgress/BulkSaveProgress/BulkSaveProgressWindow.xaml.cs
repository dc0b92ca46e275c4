/*
 * Progress window that closes itself when its view model raises CloseWindowRequested, and treats
 * any other close, such as the user closing it, as a request to cancel.
 */
using System.Windows;

namespace Lornetec.CompareTool.ComparisonProgress.BulkSaveProgress;

public partial class BulkSaveProgressWindow : CompareSelector.LornetecWindowBase, CustomControls.ICloseable
{
    /// <summary>
    /// Set just before a close requested by the view model, so that OnClosing skips cancelling.
    /// </summary>
    private bool _isClosing;

    public BulkSaveProgressWindow()
    {
        InitializeComponent();
    }

    public BulkSaveProgressViewModel? ViewModel => DataContext as BulkSaveProgressViewModel;

    private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        if (_isClosing)
        {
            return;
        }

        ViewModel?.Cancel();
    }

    private void OnCloseWindowRequested(object sender, EventArgs e)
    {
        if (ViewModel is not null)
        {
            // Unsubscribed before closing so the view model stops holding this window's handler.
            ViewModel.CloseWindowRequested -= OnCloseWindowRequested;
        }

        _isClosing = true;
        Close();
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (ViewModel is not null)
        {
            ViewModel.CloseWindowRequested += OnCloseWindowRequested;
        }
    }

    void CustomControls.ICloseable.Close()
    {
        base.Close();
    }
}
