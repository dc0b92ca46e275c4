using System;
using Lornetec.CompareTool.CustomControls;
using Lornetec.Dms.Local;
using Lornetec.Utilities.NetFramework;

namespace Lornetec.CompareTool.CompareSelector;

/// <summary>
/// Save-file picker, anchored on the active shell window.
/// </summary>
internal class SaveFileDialogService : ISaveFileDialogService
{
    /// <inheritdoc />
    public string? GetPathFromDialog(
        string windowTitle,
        string initialFilename,
        string forceExtension,
        string? initialDirectory = null,
        bool preferForegroundActivation = false)
    {
        // With foreground activation preferred the dialog gets no owner window.
        var owner = preferForegroundActivation
            ? IntPtr.Zero
            : WindowDialogHelper.TryGetActiveShellOwnerHwnd();
        // A zero owner handle shows the dialog unowned, which lets it come to the foreground by
        // itself rather than staying behind the shell window.
        return Utils.GetSavePathUsingDialog(owner, windowTitle, initialFilename, forceExtension, initialDirectory);
    }
}
