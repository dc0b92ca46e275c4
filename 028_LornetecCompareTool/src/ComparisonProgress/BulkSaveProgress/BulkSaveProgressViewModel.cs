/*
 * Backs the bulk-save progress window by exposing the progress source for binding, cancelling the
 * token source it was given when the user cancels, and raising CloseWindowRequested so the window
 * can close itself. When no handler is attached, CloseWindow has no effect.
 */
using System.Threading;
using CommunityToolkit.Mvvm.Input;
using Lornetec.CompareTool.CustomControls;
using Lornetec.Utilities.NetFramework.Windows;

namespace Lornetec.CompareTool.ComparisonProgress.BulkSaveProgress;

public class BulkSaveProgressViewModel(
    IWindowConfigurationProvider windowConfigurationProvider,
    IDispatcherWrapper dispatcherWrapper,
    TaskProgressSource progressSource,
    CancellationTokenSource cancellationTokenSource
) : LornetecViewModelBase(windowConfigurationProvider)
{
    private readonly IDispatcherWrapper _dispatcherWrapper = dispatcherWrapper;
    private readonly CancellationTokenSource _cancellationTokenSource = cancellationTokenSource;

    public TaskProgressSource ProgressSource { get; } = progressSource;

    public event EventHandler? CloseWindowRequested;

    public void CloseWindow()
    {
        // The event is raised inside the dispatcher wrapper's Run rather than directly, so
        // CloseWindow can be called from code outside the window.
        _dispatcherWrapper.Run(() => CloseWindowRequested?.Invoke(this, EventArgs.Empty));
    }

    public RelayCommand CancelCmd => new RelayCommand(Cancel);

    public void Cancel()
    {
        // This cancels the same token source the creator passed in, so any work observing its
        // token sees the request. The window also calls this when the user closes it.
        _cancellationTokenSource.Cancel();
    }

    public string Title => (WindowTitle + " - " + Lornetec.Culture.ComparisonProgress.BulkSave_TitleSuffix);

    public static string HeaderText => Lornetec.Culture.ComparisonProgress.BulkSave_Header;

    public static string CancelBtnContent => Lornetec.Culture.ComparisonProgress.BulkSave_Cancel;
}
