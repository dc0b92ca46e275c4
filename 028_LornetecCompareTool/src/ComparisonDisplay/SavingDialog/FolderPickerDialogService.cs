/*
 * Shows a folder picker owned by the open ExportOutputDialogWindow and returns the chosen folder
 * path. It returns null when the picker is not confirmed. The starting folder comes from the
 * optional initial location.
 */
using Lornetec.CompareTool.Exporters;
using Lornetec.Dms.Local;
using Lornetec.Utilities.NetFramework.Windows;

// ReSharper disable once CheckNamespace
namespace Lornetec.CompareTool.ComparisonDisplay.SavingDialog;

public class FolderPickerDialogService : IFolderPickerDialogService
{
    private readonly IDispatcherWrapper dispatcherWrapper;

    public FolderPickerDialogService(IDispatcherWrapper dispatcherWrapper)
    {
        this.dispatcherWrapper = dispatcherWrapper;
    }

    public string Show(string initialSaveLocation = null)
    {
        string result = null;
        var folderPicker = new FolderPicker
        {
            InputPath = initialSaveLocation,
        };

        dispatcherWrapper.Run(() =>
        {
            var dialog = CustomControls.WindowDialogHelper.FindWindowOfType<ExportOutputDialogWindow>();
            var success = folderPicker.ShowDialog(dialog);
            // ShowDialog gives a nullable bool, and null is treated like false, so result stays
            // null.
            if (success ?? false)
            {
                result = folderPicker.ResultPath;
            }
        });

        return result;
    }
}
