/*
 * Downloads a DMS document to a temporary local file through the shared service. Loading runs on a
 * long-running task. Refreshing downloads a new copy and keeps it only if its modification time is
 * later than that of the copy already held.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms.InputFile;
using log4net;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms.Renvobex {
    public class RenvobexInputFileLoader : IInputFileLoader <RenvobexFileDescriptor> {

        private static readonly ILog Logger = LogManager.GetLogger(typeof(RenvobexInputFileLoader));

        private readonly RenvobexService _renvobexService;

        public RenvobexInputFileLoader(RenvobexService renvobexService) {
            _renvobexService = renvobexService;
        }

        public Task<LocalFile> LoadAsync(RenvobexFileDescriptor inputFile, CancellationToken cancellationToken) {
            // The token is only passed to StartNew, so it can stop the task from starting but does
            // not interrupt a download already running.
            return Task.Factory.StartNew(() => LoadFile(inputFile), cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        private LocalFile LoadFile(RenvobexFileDescriptor inputFile) {
            TempFile tempFile = TempFileFactory.Default.FromFileName(inputFile.DisplayFileName);

            // The service reports failure by returning false, which becomes an InputFileException
            // for the caller.
            if (!_renvobexService.DownloadFile(inputFile, tempFile.FilePath)) {
                throw new InputFileException("Something went wrong when trying to download the file.");
            }

            return new LocalFile(tempFile.FilePath);
        }

        public async Task<LocalFile> TryRefreshAsync(
            RenvobexFileDescriptor inputFile,
            LocalFile currentLocalFile,
            CancellationToken cancellationToken
        ) {
            try {
                LocalFile localFile = await LoadAsync(inputFile, cancellationToken).ConfigureAwait(false);
                // Both times are compared in UTC. A lifted comparison with a null side is false,
                // so a missing time on either file means no refresh and null is returned.
                DateTime? inputDateModified = localFile.DateModified?.ToUniversalTime();
                DateTime? currentLocalDateModified = currentLocalFile.DateModified?.ToUniversalTime();
                if (inputDateModified > currentLocalDateModified) {
                    return localFile;
                }
            } catch (Exception exception) when (!cancellationToken.IsCancellationRequested) {
                // Errors are logged and swallowed only when cancellation was not requested; after
                // cancellation they propagate to the caller.
                Logger.Error(exception);
            }
            return null;
        }
    }
}
