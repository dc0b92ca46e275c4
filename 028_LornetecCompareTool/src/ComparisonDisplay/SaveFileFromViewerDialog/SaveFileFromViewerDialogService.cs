/*
 * Opens the save-from-viewer window as a modal dialog for one file. The injected view model, the
 * same instance on every call, is first given the target and then becomes the data context of a
 * new window that is positioned and shown on the dispatcher.
 */
using Lornetec.CompareTool.CustomControls;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard.Files;

// ReSharper disable once CheckNamespace
namespace Lornetec.CompareTool.ComparisonDisplay.SaveFileFromViewerDialog;

public class SaveFileFromViewerDialogService
{
    private readonly IDispatcherWrapper dispatcherWrapper;
    private readonly SaveFileFromViewerViewModel saveFileFromViewerViewModel;

    public SaveFileFromViewerDialogService(IDispatcherWrapper dispatcherWrapper, SaveFileFromViewerViewModel saveFileFromViewerViewModel)
    {
        this.dispatcherWrapper = dispatcherWrapper;
        this.saveFileFromViewerViewModel = saveFileFromViewerViewModel;
    }

    public void Show(FilePath filePath, FileName filename)
    {
        var exportTarget = new ExportTarget(filePath, filename);
        // Init has to run before the window binds, because it replaces SectionViewModels through a
        // plain auto-property that raises no change notification.
        saveFileFromViewerViewModel.Init(exportTarget);

        dispatcherWrapper.Run(() =>
        {
            var dialog = new SaveFileFromViewerWindow
            {
                DataContext = saveFileFromViewerViewModel
            };

            WindowDialogHelper.SetWindowStartupLocation(dialog);
            dialog.ShowDialog();
        });
    }
}
