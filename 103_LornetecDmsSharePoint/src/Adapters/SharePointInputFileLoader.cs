/*
 * Downloads a SharePoint file into a temp file named after its display name and returns it as a
 * LocalFile. TryRefreshAsync first asks the service for the server's modification date and
 * downloads through LoadAsync only when the cached copy is older.
 */
using Lornetec.Dms.InputFile;
using Lornetec.Dms.SharePoint;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Files;
using System;
using System.Threading.Tasks;

namespace Lornetec.Dms.SharePoint.Adapters
{
    /// <summary>
    /// <see cref="IInputFileLoader{SharePointFileDescriptor}"/>
    /// implementation.
    /// Downloads the given input file from SharePoint
    /// and writes it to a temp file.
    /// </summary>
    public class SharePointInputFileLoader : IInputFileLoader<SharePointFileDescriptor>, IInputFileLoader
    {
        private readonly ISharePointService _sharePointService;

        public SharePointInputFileLoader(ISharePointService sharePointService)
        {
            _sharePointService = sharePointService;
        }
        #region IInputFileLoader<FileDescriptor> Members
        public async Task<LocalFile> LoadAsync(SharePointFileDescriptor inputFile, System.Threading.CancellationToken cancellationToken)
        {
            // DisplayFileName adds a version suffix when a version is pinned, so a pinned version
            // and the latest get different file names.
            var Temp = TempFileFactory.Default.FromFileName(inputFile.DisplayFileName);
            var response = await _sharePointService.DownloadFile(
                fileDescriptor: inputFile,
                outputFile: (string)Temp.FilePath,
                cancellationToken: cancellationToken)
                .ConfigureAwait(false);
            // Only a failure response is checked; any other response is taken as a completed
            // download to the temp path.
            if (response is SharePointFailure failure) throw new WorkerCommunicationException(failure.ErrorMessage);
            return new LocalFile(Temp.FilePath);
        }

        /// <summary>
        /// Re-download the file only if SharePoint reports a modification date that's later
        /// than the cached local's <c>DateModified</c>. Returns null when no refresh is needed.
        /// </summary>
        public async Task<LocalFile> TryRefreshAsync(
            SharePointFileDescriptor inputFile,
            LocalFile currentLocalFile,
            System.Threading.CancellationToken cancellationToken)
        {
            DateTimeOffset? serverModified = await _sharePointService
                .GetDocumentModificationDate(inputFile, cancellationToken)
                .ConfigureAwait(false);

            // If either date is unknown, no comparison is possible, so null (no refresh) is
            // returned rather than forcing a download.
            if (!serverModified.HasValue || !currentLocalFile.DateModified.HasValue) return null;
            // Both sides are compared in UTC. A local copy modified at 10:00Z against a server
            // date of 10:05Z is older and is reloaded; an equal or later local time returns null.
            if (currentLocalFile.DateModified.Value.ToUniversalTime() >= serverModified.Value.UtcDateTime) return null;

            return await LoadAsync(inputFile, cancellationToken).ConfigureAwait(false);
        }
        #endregion
    }
}
