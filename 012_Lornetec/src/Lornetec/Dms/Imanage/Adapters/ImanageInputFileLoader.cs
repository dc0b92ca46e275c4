using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms.Imanage.Adapters;

/// <summary>Loads files from a document management system.</summary>
public class ImanageInputFileLoader : IInputFileLoader<ImanageFileDescriptor>
{
    private readonly IImanageService _imanageService;

    /// <summary>Constructor.</summary>
    public ImanageInputFileLoader(IImanageService imanageService)
    {
        _imanageService = imanageService;
    }

    /// <summary>Gets the local version of a <paramref name="inputFile"/> from iManage.</summary>
    public async Task<LocalFile> LoadAsync(ImanageFileDescriptor inputFile, CancellationToken cancellationToken)
    {
        // File opened from iManage Work cache - already local, just copy it
        if (inputFile.LocalFilePath != null)
        {
            // The cache file is copied to a temp file rather than handed over directly, so later
            // work on the result never touches imanage Work's cached copy.
            return await Task.Run(() => new LocalFile(
                TempFileFactory.Default.AsCopyOfExistingFile(inputFile.LocalFilePath).FilePath),
                cancellationToken).ConfigureAwait(false);
        }

        // Regular iManage document - download from server
        return await DownloadFromImanage(inputFile, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// If the current local file from the DMS is outdated, tries to get a new version. Otherwise, returns <c>null</c>.
    /// </summary>
    public async Task<LocalFile> TryRefreshAsync(ImanageFileDescriptor inputFile, LocalFile currentLocalFile,
        CancellationToken cancellationToken)
    {
        var documentInfoResult = await _imanageService
            .GetDocumentInfoAsync(inputFile.Library, inputFile.ResourceId, cancellationToken)
            .ConfigureAwait(false);
        // A failed lookup or a local file with no DateModified makes the comparison false, so both
        // keep the current copy instead of downloading.
        if (documentInfoResult is ImanageSuccess<Models.IImanageDocumentInfo> {Result: {EditDate: var serverDateModified}} &&
            currentLocalFile.DateModified?.ToUniversalTime() < serverDateModified.ToUniversalTime())
        {
            // Downloads the latest copy only when the server edit is strictly newer than the local
            // copy, comparing both in UTC.
            return await DownloadFromImanage(inputFile, cancellationToken).ConfigureAwait(false);
        }
        // Null tells the caller the current local file is still current or the server could not be
        // asked.
        return null;
    }

    /// <summary>Copies file from the document management system to a local temp file</summary>
    /// <param name="inputFile">File to get.</param>
    /// <param name="cancellationToken">Cancelation token.</param>
    /// <returns>File retrieved from the document management system.</returns>
    private async Task<LocalFile> DownloadFromImanage(ImanageFileDescriptor inputFile, CancellationToken cancellationToken)
    {
        // iManage does not support filenames over 255 chars
        var maxFileNameLength = 255;

        // Truncate keeping prefix and extension
        var safeFileName = inputFile.DisplayFileName.TrimToLength(maxFileNameLength, keepPrefix: true);
        // The temp file is named after the shortened display name, so the downloaded file keeps
        // its extension.
        var tempFile = TempFileFactory.Default.FromFileName(safeFileName);

        var iManageResponse = await _imanageService
            .DownloadFileAsync(inputFile, tempFile.FilePath, cancellationToken)
            .ConfigureAwait(false);
        if (iManageResponse is ImanageFailure downloadFailure)
        {
            // A failed download throws instead of returning a file that may be empty or partial.
            throw new WorkerCommunicationException(downloadFailure.ErrorMessage);
        }

        return new LocalFile(tempFile.FilePath);
    }

}
