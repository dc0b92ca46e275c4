/*
 * Asks the user for a destination through the save dialog service, run via the dispatcher wrapper,
 * then copies an existing file there and records the chosen folder as the previous location.
 */
using System.IO;
using Lornetec.Utilities.NetFramework.Windows;

namespace Lornetec.Dms.Local;

public class LocalFileSaver: ILocalFileSaver
{
    private readonly IDispatcherWrapper _dispatcherWrapper;
    private readonly ISaveFileDialogService _saveFileDialogService;
    private readonly IPreviousWindowsLocationProvider _previousWindowsLocationProvider;
    public LocalFileSaver(
        IDispatcherWrapper dispatcherWrapper,
        ISaveFileDialogService saveFileDialogService,
        IPreviousWindowsLocationProvider previousWindowsLocationProvider) 
    {
        _dispatcherWrapper = dispatcherWrapper;
        _saveFileDialogService = saveFileDialogService;
        _previousWindowsLocationProvider = previousWindowsLocationProvider;
    }

    public bool SaveFile(string windowTitle, string initialFileName, string extension, string sourceFilePath, string? initialDirectory = null, bool isBackgroundJob = false)
    {
        string? outputPath = null;

        // outputPath is assigned inside the delegate, so this requires Run to execute it before
        // returning; a null or blank path, such as from a cancelled dialog, copies nothing and
        // returns false.
        _dispatcherWrapper.Run(()=>
        {
            outputPath = _saveFileDialogService.GetPathFromDialog(windowTitle, initialFileName, extension, initialDirectory, isBackgroundJob);
        });

        if (string.IsNullOrWhiteSpace(outputPath))
        {
            return false;
        }

        // Overwrites any existing destination file; a failed copy propagates and leaves the
        // previous location unchanged.
        File.Copy(sourceFilePath, outputPath, true);
        _previousWindowsLocationProvider.PreviousLocation = Path.GetDirectoryName(outputPath) ?? string.Empty;

        return true;
    }
}
