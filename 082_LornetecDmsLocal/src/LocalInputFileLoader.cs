/*
 * Produces LocalFile working copies of local input files on the thread pool. Each load copies the
 * source into a temporary file via TempFileFactory. A refresh makes a new copy only when the
 * source's last write time is later than the current copy's DateModified, and returns null
 * otherwise.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms.Local;

/// <summary>
/// Loads local files asynchronously using Task.Run.
/// </summary>
public class LocalInputFileLoader :  IInputFileLoader<LocalInputFile>
{
    /// <inheritdoc />
    public Task<LocalFile> LoadAsync(LocalInputFile inputFile, CancellationToken cancellationToken)
    {
        // The token can only stop the task from starting; once CreateCopyFile runs, it is not
        // checked.
        return Task.Run(()=>CreateCopyFile(inputFile), cancellationToken);
    }

    /// <inheritdoc />
    public Task<LocalFile?> TryRefreshAsync(LocalInputFile inputFile, LocalFile currentLocalFile, CancellationToken cancellationToken)
    {
        return Task.Run(()=>
        {
            var newFileDateModified = new FileInfo(inputFile.ResourcePath).LastWriteTime;
            var currentFileDateModified = currentLocalFile.DateModified;

            return currentFileDateModified < newFileDateModified
                ? CreateCopyFile(inputFile)
                : null;

        }, cancellationToken);
    }

    private static LocalFile CreateCopyFile(LocalInputFile file)
    {
        var tempFile = TempFileFactory.Default
            .AsCopyOfExistingFile((FilePath)file.ResourcePath, file.DisplayFileName);

        return new LocalFile(tempFile.FilePath);
    }
}
