/*
 * Gives callers a temporary local copy of a NetDocuments document, named after its display name.
 * LoadAsync copies from the descriptor's existing local path when it has one, and otherwise
 * downloads the descriptor's version first. TryRefreshAsync downloads again only when the server's
 * modified time is later than the current local copy's. When it finds no newer copy, it returns
 * null.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Lornetec.Dms.NetDocuments.Api;

using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;


namespace Lornetec.Dms.NetDocuments.Adapters
{
    public class NetDocsInputFileLoader
        : IInputFileLoader<NetDocsFileDescriptor>, IInputFileLoader
    {
        private readonly NetDocsApiV1Documents _netDocsApi;


        public NetDocsInputFileLoader(NetDocsApiV1Documents netDocsApi)
        {
            _netDocsApi = netDocsApi;
        }


        public async Task<LocalFile> LoadAsync(
            NetDocsFileDescriptor inputFile,
            CancellationToken cancellationToken
        )
        {
            // The name is built before either branch, so the cached copy and the downloaded copy
            // get the same name.
            var tempFilename = GetTempFilename(inputFile);

            TempFile tempFile;

            if (inputFile.LocalFilePath != null)
            {
                // The file has been downloaded before, so don't redownload it
                var localFilePath = inputFile.LocalFilePath;

                // The copy runs on the thread pool; the token only stops it if cancelled before
                // the work starts.
                tempFile = await Task
                    .Run(() => TempFileFactory.Default.AsCopyOfExistingFile(localFilePath, tempFilename),
                        cancellationToken)
                    .ConfigureAwait(false);
            }
            else
            {
                var downloadedFile = await _netDocsApi
                    .DownloadDocumentAsync(inputFile.DocumentId, inputFile.VersionNumber)
                    .ConfigureAwait(false);

                tempFile = TempFileFactory.Default
                    .AsCopyOfExistingFile(downloadedFile.FilePath, tempFilename);
            }

            return new LocalFile(tempFile.FilePath);
        }


        public async Task<LocalFile> TryRefreshAsync(
            NetDocsFileDescriptor inputFile,
            LocalFile currentLocalFile,
            CancellationToken cancellationToken
        )
        {
            var documentInfo = await _netDocsApi
                .GetDocumentInfoAsync(inputFile.DocumentId)
                .ConfigureAwait(false);

            // Both sides are nullable, so a missing documentInfo or DateModified makes the
            // comparison false, giving null. Example: server time 10:05 UTC against local 10:00
            // UTC is newer, so it downloads.
            if (documentInfo?.StandardAttributes.Modified.ToUniversalTime()
                > currentLocalFile.DateModified?.ToUniversalTime())
            {
                var tempFilename = GetTempFilename(inputFile);

                var downloadedFile = await _netDocsApi
                    .DownloadDocumentAsync(inputFile.DocumentId, inputFile.VersionNumber)
                    .ConfigureAwait(false);

                // A null download falls through to the null return, the same as "not newer".
                if (downloadedFile != null)
                {
                    var tempFile = TempFileFactory.Default
                        .AsCopyOfExistingFile(downloadedFile.FilePath, tempFilename);

                    return new LocalFile(tempFile.FilePath);
                }
            }

            return null;
        }


        private static FileName GetTempFilename(NetDocsFileDescriptor inputFile)
        {
            // This keeps the temp file's name within 255 characters.
            return inputFile.DisplayFileName.TrimToLength(255, true);
        }
    }
}
