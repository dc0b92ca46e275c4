/*
 * Carries one launch's file manager config and done callback into a window's IoC scope, so the
 * view model can take both through its constructor.
 */
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Disposable;
using Lornetec.Utilities.NetStandard.Extensions;

namespace ElraVan.WebHost.FileManager;

public class FileManagerWindowContext : LockableDisposableBase
{
    private readonly IFileManagerConfig _fileManagerConfig;
    /// <summary>
    /// Receives the chosen files, an empty sequence when the window is closed, or null.
    /// </summary>
    private readonly Action<IEnumerable<IInputFile>?> _onDoneCallback;

    public IFileManagerConfig FileManagerConfig => _fileManagerConfig;
    public Action<IEnumerable<IInputFile>?> OnDoneCallback => _onDoneCallback;

    public FileManagerWindowContext(IFileManagerConfig fileManagerConfig,
                                    Action<IEnumerable<IInputFile>?> onDoneCallback)
    {
        _fileManagerConfig = fileManagerConfig;
        _onDoneCallback = onDoneCallback;
    }

    /// <summary>
    /// Nothing to release: the object only holds references it was given.
    /// </summary>
    protected override void PerformDispose(bool disposing)
    {
    }
}
