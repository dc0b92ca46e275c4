using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms.Imanage.Http;
using Lornetec.Dms.Imanage.Models;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#nullable enable

namespace Lornetec.Dms.Imanage.Rest
{
    /// <summary>
    /// The helpers the REST calls share: sending (plain and multipart), the metadata search, and
    /// reading the bodies of the user, library and dialog-token replies.
    /// </summary>
    public sealed partial class ImanageRestClient
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ImanageRestClient));

        /// <summary>
        /// Sends the request once, or up to the retry limit when <paramref name="retryable"/>. A
        /// failure status comes back as a failure and no message; on success the reply is handed
        /// back undisposed when <paramref name="keepResponse"/>, so the caller can read its body.
        /// </summary>
        private async Task<(ImanageResponse Response, HttpResponseMessage? Message)> SendAsync(
            Func<HttpRequestMessage> requestFactory,
            ImanageOperationContext operation,
            CancellationToken ct,
            bool keepResponse,
            bool retryable)
        {
            for (int attempt = 1; ; attempt++)
            {
                HttpResponseMessage message;
                try
                {
                    using HttpRequestMessage request = requestFactory();
                    message = await Http.SendAsync(request, ct).ConfigureAwait(false);
                }
                catch (HttpRequestException e)
                {
                    return (new ImanageFailure { ErrorMessage = e.Message, Operation = operation.Name, Kind = ImanageFailureKind.Http, Exception = e, IsConnectionFailure = true }, null);
                }

                if (retryable && attempt <= ImanageRetryHandler.MaxRetries
                    && message.StatusCode is System.Net.HttpStatusCode.TooManyRequests or System.Net.HttpStatusCode.ServiceUnavailable)
                {
                    TimeSpan wait = ImanageRetryHandler.WaitBefore(message, attempt);
                    message.Dispose();
                    await Task.Delay(wait, ct).ConfigureAwait(false);
                    continue;
                }

                if (!message.IsSuccessStatusCode)
                {
                    string body = await message.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
                    Log.Warn($"{operation} failed: HTTP {(int)message.StatusCode}, iManage code {ErrorCodeOf(body) ?? "none"} - {Snippet(body)}");
                    ImanageFailure failure = new()
                    {
                        ErrorMessage = $"{operation.Describe()} failed (HTTP {(int)message.StatusCode})",
                        HttpStatus = (int)message.StatusCode,
                        ErrorCode = ErrorCodeOf(body),
                        Operation = operation.Name,
                        Kind = ImanageFailureKind.Http,
                        InsufficientScope = (int)message.StatusCode == 403 && body.Contains("insufficient_scope", StringComparison.OrdinalIgnoreCase)
                    };
                    message.Dispose();
                    return (failure, null);
                }

                if (keepResponse)
                    return (ImanageResponse.Success(), message);

                message.Dispose();
                return (ImanageResponse.Success(), null);
            }
        }

        /// <summary>
        /// POSTs a multipart body: the JSON profile as the "profile" part, then whatever
        /// <paramref name="addContent"/> adds (the file). On success the reply body comes back
        /// wrapped for <see cref="BackwardsCompatibleDocument"/>.
        /// </summary>
        private async Task<(ImanageResponse Response, ImanageLegacyReply? Wrapper)> SendMultipartAsync(
            Func<Uri> url,
            ImanageOperationContext operation,
            string accessToken,
            string jsonProfile,
            Action<MultipartFormDataContent> addContent,
            bool retryable,
            CancellationToken ct)
        {
            (ImanageResponse response, HttpResponseMessage? message) = await SendAsync(
                () =>
                {
                    MultipartFormDataContent content = new()
                    {
                        { new StringContent(jsonProfile, Encoding.UTF8, "application/json"), "profile" }
                    };
                    addContent(content);

                    return new HttpRequestMessage(HttpMethod.Post, url())
                    {
                        Content = content,
                        Headers = { Authorization = new AuthenticationHeaderValue("Bearer", accessToken) }
                    };
                },
                operation,
                ct,
                keepResponse: true,
                retryable);

            if (response.IsFailure)
                return (response, null);

            using (message)
            {
                string body = await message!.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
                try
                {
                    return JToken.Parse(body) is JObject root
                        ? (response, new ImanageLegacyReply(root))
                        : (Refused(operation, "a body that is not an object"), null);
                }
                catch (JsonReaderException e)
                {
                    ImanageFailure failure = Refused(operation, "a body that is not JSON");
                    failure.Exception = e;
                    return (failure, null);
                }
            }
        }

        private static ImanageFailure Refused(ImanageOperationContext operation, string what) => new()
        {
            ErrorMessage = $"iManage answered {operation.Describe()} with {what}",
            Operation = operation.Name,
            Kind = ImanageFailureKind.NonJson
        };

        /// <summary>The created document's id and link; the library is the one posted to.</summary>
        private static ImanageSimplifiedDocument ExtractDocument(JObject document, string libraryId, string parentId)
        {
            string? id = ProfileString(document, "id");
            if (string.IsNullOrEmpty(id))
            {
                throw new ImanageMutationException(
                    callName: nameof(ExtractDocument),
                    kind: ImanageFailureKind.EmptyResponse,
                    message: $"iManage did not return the new document's id (parent {parentId})");
            }

            string? link = ProfileString(document, "iwl") ?? ProfileString(document, "link");

            return new ImanageSimplifiedDocument(id, link!, ProfileString(document, "database") ?? libraryId);
        }

        /// <summary>
        /// Runs a metadata search on one field of a library's documents and returns every hit's
        /// fields as name/value pairs, hit after hit. <paramref name="failFast"/> sends once instead
        /// of retrying.
        /// </summary>
        private async Task<ImanageResponse<Tuple<string, string>[]>> SearchMetadataAsync(
            string accessToken, string endpointUrl, string library, string field, string value, int limit, bool failFast, CancellationToken ct)
        {
            string url =
                $"{ApiRoot(endpointUrl)}libraries/{ImanageResponse.Encode(library)}/documents?{Uri.EscapeDataString(field)}={Uri.EscapeDataString(value)}&limit={limit}";

            ImanageOperationContext operation = new("SearchMetadata", build: env => ImanageMutationParts.Uri($"libraries/{library}/documents", env))
            {
                Uri = { [field] = value, ["limit"] = limit.ToString(System.Globalization.CultureInfo.InvariantCulture) }
            };

            if (failFast)
                return await Http.SendApiNoRetryAsync(url, t => Get(url, t), accessToken, operation, ct, ParseHitPairs);

            try
            {
                ImanageApiReply reply = await Http.SendApiAsync(url, t => Get(url, t), accessToken, operation, ct);
                return ImanageResponse.Success(ParseHitPairs(reply.Body));
            }
            catch (ImanageMutationException e)
            {
                return e.ToFailure<Tuple<string, string>[]>();
            }
        }

        private static Tuple<string, string>[] ParseHitPairs(string body) =>
            (DataArray(body) ?? [])
                .OfType<JObject>()
                .SelectMany(hit => hit.Properties())
                .Where(p => p.Value is JValue)
                .Select(p => Tuple.Create(p.Name, Convert.ToString(((JValue)p.Value).Value, System.Globalization.CultureInfo.InvariantCulture) ?? ""))
                .ToArray();

        private async Task<ImanageResponse<WorkspaceInfo[]>> SearchWorkspacesCoreAsync(
            string accessToken,
            string endpointUrl,
            string library,
            string query,
            string call,
            Func<ImanageUriParts, string> build,
            CancellationToken ct,
            Func<string, WorkspaceInfo[]?> parse)
        {
            string url = $"{ApiRoot(endpointUrl)}search/workspaces?libraries={library}&q={Uri.EscapeDataString(query)}";

            return await Http.SendApiNoRetryAsync(
                url,
                t => Get(url, t),
                accessToken,
                new(call, build: build, limits: ImanageMutationParts.Limits),
                ct,
                json => parse(json) ?? []);
        }

        /// <summary>The libraries in a reply's data list; null when the body holds no data list.</summary>
        private static LibraryInfo[]? DeserialiseIImanageLibraries(string body) =>
            DataArray(body)?.OfType<JObject>().Select(library => library.ToObject<LibraryInfo>()!).ToArray();

        /// <summary>The user's id and user name from a users/me reply; empty strings when missing.</summary>
        private static (string userId, string userName) ExtractUserInfo(string body)
        {
            JObject? user = DataObject(body) is { } data ? data["user"] as JObject ?? data : null;

            return user is null
                ? (string.Empty, string.Empty)
                : (ProfileString(user, "id") ?? string.Empty, ProfileString(user, "username") ?? string.Empty);
        }

        /// <summary>A top-level field of the reply's data object (or of its user object).</summary>
        private static string? ExtractProperty(string body, string name)
        {
            JObject? data = DataObject(body);
            if (data is null)
                return null;

            return ProfileString(data, name) ?? (data["user"] is JObject user ? ProfileString(user, name) : null);
        }

        private static string ExtractDialogToken(string body)
        {
            JObject? data = DataObject(body);
            return (data is null ? null : ProfileString(data, "dialog_token") ?? ProfileString(data, "token")) ?? string.Empty;
        }

        private static JObject? DataObject(string body)
        {
            try
            {
                return (JToken.Parse(body) as JObject)?["data"] as JObject;
            }
            catch (JsonReaderException)
            {
                return null;
            }
        }

        /// <summary>The library's id when it exists and is operational; otherwise null.</summary>
        private async Task<string?> GetOperationalLibraryIfExistsAsync(string libraryId, string accessToken, string endpointUrl, CancellationToken ct)
        {
            string url = $"{endpointUrl}/libraries/{Uri.EscapeDataString(libraryId)}?fields=id,status";
            using HttpRequestMessage req = new(HttpMethod.Get, url);
            req.Headers.Add("X-Auth-Token", accessToken);
            req.Headers.Add("Accept", "application/json");
            using HttpResponseMessage response = await DownloadService.GetHttpClient().SendAsync(req, ct).ConfigureAwait(false);
            string body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                Log.Warn($"GetLibrary {libraryId} failed: HTTP {(int)response.StatusCode} - {Snippet(body)}");
                return null;
            }

            LibraryInfo? library = DataObject(body)?.ToObject<LibraryInfo>();
            bool cloudApi = endpointUrl.TrimEnd('/').EndsWith("/api/v2", StringComparison.OrdinalIgnoreCase);

            return library is not null && IsOperational(library.Status, cloudApi)
                ? (string.IsNullOrEmpty(library.Id) ? libraryId : library.Id)
                : null;
        }

        /// <summary>
        /// Cloud libraries report "operational" (or "active"); on-premises servers may also leave
        /// the status empty or report "online".
        /// </summary>
        private static bool IsOperational(string? status, bool cloudApi)
        {
            if (string.Equals(status, "operational", StringComparison.OrdinalIgnoreCase)
                || string.Equals(status, "active", StringComparison.OrdinalIgnoreCase))
                return true;

            return !cloudApi && (string.IsNullOrEmpty(status) || string.Equals(status, "online", StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>A create-document or create-version reply body, as received.</summary>
    internal sealed record ImanageLegacyReply(JObject Wrapped);

    /// <summary>
    /// Reads the created document from a create reply whether the server nests it under
    /// data.document (newer) or returns it as data itself (older).
    /// </summary>
    internal static class BackwardsCompatibleDocument
    {
        internal enum Kind
        {
            Post,
            Version
        }

        public static JObject FromLegacyResponse(JObject reply, Kind kind)
        {
            JObject? data = reply["data"] as JObject;
            JObject? document = data?["document"] as JObject ?? data ?? (reply["id"] is not null ? reply : null);

            return document ?? throw new ImanageMutationException(
                callName: kind == Kind.Post ? "PostDocumentAsync" : "PostVersionAsync",
                kind: ImanageFailureKind.EmptyResponse,
                message: "iManage did not return the created document");
        }
    }

    /// <summary>The HTTP client the REST calls share.</summary>
    internal static class DownloadService
    {
        public static HttpClient GetHttpClient() => ImanageHttpTransport.Client;
    }

    /// <summary>Values the dialog-token request identifies the caller with.</summary>
    internal static class ImanageLoginInformation
    {
        /// <summary>Version of the dialog protocol asked for.</summary>
        public const string PROTOCOL_VERSION = "2";

        /// <summary>Application id sent as appid (the product's name, not a secret).</summary>
        public const string DEV_SERVICE_ID = "Lornetec";
    }
}
