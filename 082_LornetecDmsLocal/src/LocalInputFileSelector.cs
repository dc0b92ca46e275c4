/*
 * Shows the open dialog through the dispatcher and maps each accepted LocalFile to a
 * LocalInputFile built from its path, returning an empty sequence when the dialog is cancelled or
 * fails.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Dms;
using Lornetec.Utilities.NetFramework.Windows;

namespace Lornetec.Dms.Local;

/// <summary>
/// Selects local files from the file system using FileDialogService.
/// </summary>
public class LocalInputFileSelector : Lornetec.Dms.IInputFileSelector<LocalInputFile>
{
    private readonly FileDialogService _fileDialogService;
    private readonly IDispatcherWrapper _dispatcherWrapper;

    public LocalInputFileSelector(
        FileDialogService fileDialogService,
        IDispatcherWrapper dispatcherWrapper)
    {
        _fileDialogService = fileDialogService;
        _dispatcherWrapper = dispatcherWrapper;
    }

    public IEnumerable<LocalInputFile> SelectFiles()
    {
        return _dispatcherWrapper.Run(() =>
        {
            var result = _fileDialogService.OpenDialog("Open");

            if (!result.Success || result.Files == null)
            {
                return Enumerable.Empty<LocalInputFile>();
            }

            // This Select is lazy and sits on FileDialogService's deferred query, so path checks,
            // info messages and LocalInputFile construction happen when the caller enumerates,
            // outside the dispatcher call, and again on each enumeration.
            return result.Files
                .Select(file => new LocalInputFile((string)file.FilePath));
        });
    }
}
