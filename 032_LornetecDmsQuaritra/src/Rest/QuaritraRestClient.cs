using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Lornetec.Utilities.NetStandard;

namespace Lornetec.Dms.Quaritra.Rest
{
    /// <summary>
    /// The signed-in Renvobex 365 document API: the document versions, plus resolving the URL a
    /// version's stored bytes are served from.
    ///
    /// <para>Each call attaches an <see cref="IQuaritraTokenProvider"/> token and throws
    /// <see cref="QuaritraRestException"/> (or <see cref="QuaritraNotAuthenticatedException"/>)
    /// otherwise. There is no anonymous fallback.</para>
    /// </summary>
    public sealed class QuaritraRestClient : IQuaritraRestClient
    {
        /// <summary>The property names the Renvobex 365 SDK uses for a version download URL.</summary>
        private static readonly string[] DownloadUrlPropertyNames =
        {
            "downloadurl",
            "downloaduri",
            "downloadlink"
        };

        private readonly IQuaritraTokenProvider tokenProvider;
        private readonly HttpClient httpClient;

        public QuaritraRestClient(
            IQuaritraTokenProvider tokenProvider,
            HttpClient httpClient = null)
        {
            this.tokenProvider = tokenProvider;
            // When no client is passed, the shared transport client is used, so this instance must
            // not dispose it.
            this.httpClient = httpClient ?? QuaritraHttpTransport.Client;
        }

        /// <summary>
        /// The document's versions, each carrying its ordinal, whether it's current, when and by
        /// whom it was made and the check-in comment. Throws on any failure. Synchronous wrapper
        /// over <see cref="GetDocumentVersionsAsync"/>.
        /// </summary>
        public QuaritraDocumentVersions GetDocumentVersions(Uri tenantUrl, string url, string siteUrl)
        {
            // Blocks the calling thread until the async read completes, with no way to cancel it.
            return AsyncHelpers.RunSync(() =>
                GetDocumentVersionsAsync(tenantUrl, url, siteUrl, System.Threading.CancellationToken.None));
        }

        /// <summary>
        /// Reads the document's versions through the hub's <c>document-versions</c> proc: the
        /// <c>versions</c> (each with <c>version</c>, <c>isLatestVersion</c>, <c>created</c>, a
        /// <c>createdBy</c> and <c>checkinComment</c>) and the <c>driveItemId</c> the hub resolved.
        /// Throws on any failure.
        /// </summary>
        public async System.Threading.Tasks.Task<QuaritraDocumentVersions> GetDocumentVersionsAsync(
            Uri tenantUrl,
            string url,
            string siteUrl,
            System.Threading.CancellationToken cancellationToken)
        {
            JObject response = await RequestAsync(
                tenantUrl,
                "document-versions",
                new JObject { ["url"] = url, ["siteUrl"] = siteUrl },
                cancellationToken)
                .ConfigureAwait(false);

            // A missing or non-array "versions" yields an empty list rather than an error, and
            // entries without a usable version string are dropped, so the result may have fewer
            // items than the response held.
            return new QuaritraDocumentVersions(
                response["driveItemId"]?.Value<string>(),
                ((response["versions"] as JArray) ?? new JArray())
                .OfType<JObject>()
                .Select(Version)
                .Where(v => v != null)
                .ToArray());
        }

        /// <summary>
        /// Resolves the URL Renvobex 365 serves the bytes of the named version from, through the
        /// hub's download-url proc: the document's URL, site and the version, plus the
        /// <c>driveItemId</c>/<c>driveType</c> when known. When the response holds version
        /// entries, the named version is picked out of them; otherwise the response's own
        /// download URL is the answer. Throws on any failure.
        /// </summary>
        public async System.Threading.Tasks.Task<Uri> GetVersionDownloadUrlAsync(
            Uri tenantUrl,
            string url,
            string siteUrl,
            string driveItemId,
            string driveType,
            string version,
            System.Threading.CancellationToken cancellationToken)
        {
            var request = new JObject
            {
                ["url"]       = url,
                ["siteUrl"]   = siteUrl,
                ["version"]   = version
            };
            // The optional identifiers are left out of the request entirely when blank, rather
            // than sent as empty or null values.
            if (!string.IsNullOrWhiteSpace(driveItemId))
            {
                request["driveItemId"] = driveItemId;
            }
            if (!string.IsNullOrWhiteSpace(driveType))
            {
                request["driveType"] = driveType;
            }

            JObject response = await RequestAsync(
                tenantUrl,
                "document-versions/download-url",
                request,
                cancellationToken)
                .ConfigureAwait(false);

            // A body that carries version entries only counts when one matches the requested
            // version; without a match the result is null and the call throws, rather than falling
            // back to a download URL elsewhere in the body.
            JObject resolved = HasVersionPayload(response) ? VersionEntry(response, version) : response;
            Uri downloadUrl = resolved == null ? null : DownloadUrl(resolved);

            if (downloadUrl == null)
            {
                throw new QuaritraRestException(
                    $"Renvobex 365 returned no download URL for version {version} of {url}.");
            }

            return downloadUrl;
        }

        /// <summary>
        /// The whole request/response round trip: attaches the bearer token (no anonymous
        /// fallback), posts the JSON envelope to the hub procedure, throws on any failure with
        /// the hub's message, and parses the JSON response.
        /// </summary>
        private async System.Threading.Tasks.Task<JObject> RequestAsync(
            Uri tenantUrl,
            string path,
            JObject request,
            System.Threading.CancellationToken cancellationToken)
        {
            string accessToken = tokenProvider.GetAccessToken(tenantUrl);
            // A missing or blank token stops the call before any request is built, and the
            // distinct exception type lets a caller tell a needed sign-in apart from a transport
            // failure.
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                throw new QuaritraNotAuthenticatedException(tenantUrl);
            }

            Uri endpoint = QuaritraApi.Endpoint(tenantUrl, path);
            using (var httpRequest = new HttpRequestMessage(HttpMethod.Post, endpoint))
            {
                httpRequest.Content = new StringContent(
                    request.ToString(Formatting.None),
                    System.Text.Encoding.UTF8,
                    "application/json");
                httpRequest.Headers.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);

                try
                {
                using (HttpResponseMessage response =
                    await httpClient.SendAsync(httpRequest, cancellationToken).ConfigureAwait(false))
                {
                    // The body is read before the status check so a failure can carry the hub's
                    // own message.
                    string body =
                        await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);

                    if (!response.IsSuccessStatusCode)
                    {
                        throw QuaritraApi.Failure(endpoint, response, body);
                    }

                    // The JsonException catch covers only parsing; the not-an-object exception
                    // thrown inside the try is a QuaritraRestException and passes through
                    // unwrapped.
                    try
                    {
                        // No day/month-swapping date guesses on a mangled value.
                        var reader = new JsonTextReader(new System.IO.StringReader(body))
                        {
                            DateParseHandling = DateParseHandling.None
                        };
                        using (reader)
                        {
                            // A valid JSON array or scalar is rejected here with the same message
                            // as unparseable text, so callers never receive anything but an
                            // object.
                            return JToken.ReadFrom(reader) as JObject
                                   ?? throw new QuaritraRestException(
                                       $"Renvobex 365 response from {endpoint} is not a JSON object.");
                        }
                    }
                    catch (JsonException e)
                    {
                        throw new QuaritraRestException(
                            $"Renvobex 365 response from {endpoint} is not a JSON object.",
                            e);
                    }
                }
                }
                catch (Exception e) when (e is HttpRequestException or System.IO.IOException)
                {
                    throw new QuaritraRestException($"Renvobex 365 request to {endpoint} failed.", e);
                }
                catch (OperationCanceledException e) when (!cancellationToken.IsCancellationRequested)
                {
                    throw new QuaritraRestException($"Renvobex 365 request to {endpoint} timed out.", e);
                }
            }
        }

        // Body validation
        // ---------------

        // Whether any object anywhere in the body carries a version; walks the whole body
        // instead of depending on the wrapper shape.
        private static bool HasVersionPayload(JObject o) => o.DescendantsAndSelf().OfType<JObject>().Any(v => v["version"] != null);

        // The entry for this exact version reference — the proc was asked for one specific
        // version, and "any entry" could hand back a different one than the caller asked for.
        private static JObject VersionEntry(JObject o, string version) => o.DescendantsAndSelf().OfType<JObject>().FirstOrDefault(v => string.Equals(v["version"]?.Value<string>(), version, StringComparison.OrdinalIgnoreCase));

        // One version object { version, isLatestVersion, created, createdBy, checkinComment }.
        private static QuaritraDocumentVersion Version(JObject o)
        {
            // Returning null here is what lets the caller's filter skip entries with a blank or
            // missing version.
            string version = o["version"]?.Value<string>();
            if (string.IsNullOrWhiteSpace(version))
            {
                return null;
            }

            // A missing isLatestVersion reads as false, so a version is only marked current when
            // the response says so; created stays the raw string because parsing turned dates off.
            return new QuaritraDocumentVersion(
                version,
                o["isLatestVersion"]?.Value<bool>() ?? false,
                o["created"]?.Value<string>(),
                o["createdBy"]?["name"]?.Value<string>(),
                o["checkinComment"]?.Value<string>());
        }

        // The URL may sit under dot-qualified keys; find the first property whose local name
        // is a known download-URL name and whose value is an absolute URL.
        private static System.Uri DownloadUrl(JObject o) => o.Descendants()
                .OfType<JProperty>()
                .Where(p => DownloadUrlPropertyNames.Contains(LocalName(p.Name), StringComparer.OrdinalIgnoreCase))
                .Select(p => p.Value.Type == JTokenType.String
                    ? p.Value.Value<string>()
                    : null)
                .Select(v => Uri.TryCreate(v, UriKind.Absolute, out Uri uri)
                    ? uri
                    : null)
                .FirstOrDefault(uri => uri != null);
        /// <summary>
        /// With no dot, LastIndexOf returns -1 and the whole name is kept, so "downloadUrl" and
        /// "item.downloadUrl" both reduce to "downloadUrl".
        /// </summary>
        private static string LocalName(string name) => name.Substring(name.LastIndexOf('.') + 1);
    }

    // Errors
    // ------------

    /// <summary>
    /// A document API call that failed: connection trouble, a non-2xx response, or a 2xx
    /// whose body couldn't be parsed. Carries the HTTP status when one was given.
    /// </summary>
    public class QuaritraRestException : System.Exception
    {
        /// <summary>
        /// Null when the failure carried no HTTP status, such as a parse error or a missing
        /// download URL.
        /// </summary>
        private readonly System.Net.HttpStatusCode? statusCode;

        public QuaritraRestException(string message) : base(message)
        {
        }

        public QuaritraRestException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }

        public QuaritraRestException(
            string message,
            System.Net.HttpStatusCode statusCode) : base(message)
        {
            this.statusCode = statusCode;
        }

        public System.Net.HttpStatusCode? StatusCode => statusCode;
    }

    /// <summary>
    /// There is no usable stored token for the tenant — sign in. Distinct from a transport
    /// failure so a caller can prompt for sign-in instead of reporting offline.
    /// </summary>
    public sealed partial class QuaritraNotAuthenticatedException : QuaritraRestException
    {
        private readonly System.Uri tenantUrl;

        public System.Uri TenantUrl => tenantUrl;
    }
}
