/*
 * Fetches a revision document over HTTPS into a temporary file. Every URL in a redirect chain is
 * checked against a host allow-list, the size is capped and the whole operation is bounded by one
 * deadline. Download links a cancellation source to that deadline and lets Send follow redirects
 * by hand. It rejects oversized responses by header and again while copying, and deletes the
 * partial file on any failure. The instance owns the HttpClient, which Dispose releases.
 */
using System.Net;
using System.Net.Http;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.PrecomputedRedline
{
    /// <summary>
    /// Downloads a precomputed-redline wrapped revision to disk. Only https URLs on the
    /// allowed hosts are fetched, and no Authorization header is attached.
    /// </summary>
    public sealed class RevisionDownloader : IDisposable
    {
        /// <summary>
        /// 256 MiB, which is 268,435,456 bytes; the constructor can take a different cap.
        /// </summary>
        internal const long MaxBytes = 256L * 1024 * 1024;
        private const int MaxRedirects = 5;
        private static readonly TimeSpan DefaultDeadline = TimeSpan.FromMinutes(5);
        private static readonly string[] AllowedDomains = { "revisions.example", "revisions-dev.example" };

        private readonly HttpClient _http;
        private readonly ITempFileFactory _tempFileFactory;
        private readonly long _maxBytes;
        private readonly TimeSpan _deadline;

        internal RevisionDownloader(ITempFileFactory tempFileFactory, HttpMessageHandler handler, long maxBytes = MaxBytes, TimeSpan? deadline = null)
        {
            _tempFileFactory = tempFileFactory;
            _maxBytes = maxBytes;
            _deadline = deadline ?? DefaultDeadline;
            // HttpClient.Timeout is turned off because Download applies the deadline through its
            // linked token, so one limit covers the redirect chain and the body copy together.
            _http = new HttpClient(handler)
            {
                Timeout = Timeout.InfiniteTimeSpan,
            };
        }

        /// <summary>
        /// One of the allowed domains or its subdomains, on https.
        /// </summary>
        public static bool IsAllowed(Uri url) =>
            url.Scheme == Uri.UriSchemeHttps && Array.Exists(AllowedDomains, domain =>
                url.Host.Equals(domain, StringComparison.OrdinalIgnoreCase) ||
                url.Host.EndsWith("." + domain, StringComparison.OrdinalIgnoreCase));

        public async Task<FilePath> Download(Uri url, CancellationToken cancellationToken)
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            cts.CancelAfter(_deadline);

            using var response = await Send(url, cts.Token).ConfigureAwait(false);

            // This runs after Send, so a 3xx response with no Location header, which Send returns
            // unchanged, fails here like any other non-2xx status.
            response.EnsureSuccessStatusCode();

            // A declared length is checked before any file is created. When the header is absent,
            // this check is skipped and only the running count below applies.
            if (response.Content.Headers.ContentLength is { } length && length > _maxBytes)
            {
                throw OverLimit();
            }

            var tempFile = _tempFileFactory.FromFileName("revision.docx");
            var destinationPath = tempFile.FilePath;
            try
            {
                // Both streams are declared inside the try, so they are disposed and the file is
                // closed before the catch deletes it.
                await using var input = await response.Content.ReadAsStreamAsync(cts.Token).ConfigureAwait(false);
                await using var output = System.IO.File.Create((string)destinationPath);
                var buffer = new byte[81920];
                long total = 0;
                int read;
                while ((read = await input.ReadAsync(buffer, cts.Token).ConfigureAwait(false)) > 0)
                {
                    total += read;
                    // The count is checked before each write. With the default cap, a body of
                    // exactly 268,435,456 bytes is accepted, one more byte throws, and nothing
                    // beyond the cap is written.
                    if (total > _maxBytes)
                    {
                        throw OverLimit();
                    }

                    await output.WriteAsync(buffer.AsMemory(0, read), cts.Token).ConfigureAwait(false);
                }
            }
            catch
            {
                System.IO.File.Delete((string)destinationPath);
                throw;
            }

            return destinationPath;
        }

        // We need to manually handle redirects, as we don't want to allow
        // them to be followed into non-allowed domains.
        private async Task<HttpResponseMessage> Send(Uri url, CancellationToken cancellationToken)
        {
            for (int redirects = 0; ; redirects++)
            {
                // The check runs on every hop, so a redirect to a host off the list or to plain
                // http is refused before any request is sent to it.
                if (!IsAllowed(url))
                {
                    throw new HttpRequestException($"Refusing to download from {url.Scheme}://{url.Host}");
                }

                var response = await _http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);

                var status = (int)response.StatusCode;
                var redirect = status is >= 300 and <= 399 ? response.Headers.Location : null;
                if (redirect is null)
                {
                    return response;
                }

                response.Dispose();
                // redirects counts the hops already followed, so five redirects are followed and a
                // sixth 3xx with a Location header throws.
                if (redirects == MaxRedirects)
                {
                    throw new HttpRequestException($"More than {MaxRedirects} redirects");
                }

                // A relative Location is resolved against the current URL, while an absolute one
                // replaces it.
                url = new Uri(url, redirect);
            }
        }

        private HttpRequestException OverLimit() => new($"The revision is over the {_maxBytes} byte limit");

        public void Dispose() => _http.Dispose();
    }
}
