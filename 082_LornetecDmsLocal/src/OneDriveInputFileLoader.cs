/*
 * Downloads a OneDrive file over HTTP into a temporary local file, and later checks whether a
 * newer copy should replace it. LoadAsync builds a temp file name from the URL path and streams
 * the response body into that file. TryRefreshAsync first sends a HEAD request and compares the
 * remote timestamp with the local file's last write time. It calls LoadAsync again only when the
 * remote copy may be newer. Both paths share one static HttpClient.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.Dms.Local
{
    public class OneDriveInputFileLoader : IInputFileLoader<OneDriveFileDescriptor>
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(OneDriveInputFileLoader));

        /// <summary>
        /// One client serves every instance and call, so connections are reused rather than opened
        /// for each download.
        /// </summary>
        private static readonly HttpClient HttpClient = new HttpClient();

        public async Task<LocalFile> LoadAsync(OneDriveFileDescriptor inputFile, CancellationToken cancellationToken)
        {
            // Failures are rethrown as WorkerCommunicationException. When the token is cancelled,
            // the filter lets the original exception, such as OperationCanceledException, pass
            // through unwrapped.
            try
            {
                var tempFile = CreateTempFile(inputFile.Uri);
                await DownloadToFileAsync(inputFile.Uri, tempFile.FilePath, cancellationToken).ConfigureAwait(false);
                return new LocalFile(tempFile.FilePath);
            }
            catch (Exception e) when (!cancellationToken.IsCancellationRequested)
            {
                throw new WorkerCommunicationException(e.Message, e);
            }
        }

        public async Task<LocalFile> TryRefreshAsync(OneDriveFileDescriptor inputFile, LocalFile currentLocalFile, CancellationToken cancellationToken)
        {
            try
            {
                var remoteLastModified = await GetRemoteLastModifiedUtcAsync(inputFile.Uri, cancellationToken).ConfigureAwait(false);
                var localLastWriteUtc = File.GetLastWriteTimeUtc(currentLocalFile.FilePath);

                // A remote time at or before the local write time means nothing changed: remote
                // 10:00 UTC and local 10:05 UTC returns null. A missing remote time falls through
                // and forces a fresh download.
                if (remoteLastModified.HasValue && remoteLastModified.Value <= localLastWriteUtc)
                {
                    return null;
                }

                return await LoadAsync(inputFile, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e) when (!cancellationToken.IsCancellationRequested)
            {
                // Errors are logged and returned as null, the same value as "no update", so
                // callers keep their current file. Cancellation still propagates because of the
                // filter.
                Logger.Error("Failed checking or downloading updated OneDrive file.", e);
                return null;
            }
        }

        private static TempFile CreateTempFile(Uri uri)
        {
            // The last path segment becomes the name, so /a/report.docx gives report.docx. A path
            // ending in a slash gives an empty name, which is replaced by a GUID of 32 hex digits.
            var fileName = Path.GetFileName(uri.LocalPath);

            if (string.IsNullOrEmpty(fileName))
            {
                fileName = Guid.NewGuid().ToString("N");
            }

            return TempFileFactory.Default.FromFileName(fileName);
        }

        private static async Task DownloadToFileAsync(Uri uri, string destinationPath, CancellationToken cancellationToken)
        {
            // ResponseHeadersRead returns as soon as the headers arrive, so the body is streamed
            // to disk instead of being buffered in memory. Non-success status codes throw
            // HttpRequestException.
            using var response = await HttpClient.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();

            using var sourceStream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
            // FileMode.Create truncates any existing file at the path before writing.
            using var destinationStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None);

            await sourceStream.CopyToAsync(destinationStream, cancellationToken).ConfigureAwait(false);
        }

        private static async Task<DateTimeOffset?> GetRemoteLastModifiedUtcAsync(Uri uri, CancellationToken cancellationToken)
        {
            using var request = new HttpRequestMessage(HttpMethod.Head, uri);
            using var response = await HttpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);

            response.EnsureSuccessStatusCode();

            if (response.Content.Headers.LastModified.HasValue)
            {
                return response.Content.Headers.LastModified.Value.UtcDateTime;
            }

            // Without Last-Modified, the server's Date header is used instead. That header is the
            // time the response was made, so it is usually later than the local write time and
            // triggers a download.
            if (response.Headers.Date.HasValue)
            {
                return response.Headers.Date.Value.UtcDateTime;
            }

            return null;
        }
    }
}
