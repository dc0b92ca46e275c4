using System.Globalization;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Lornetec.Dms.Imanage.Auth;
using Lornetec.Dms.Imanage.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lornetec.Dms.Imanage.Rest
{
    /// <summary>
    /// Minimal REST client for the iManage Work 10 REST API v2.
    /// </summary>
    public sealed partial class ImanageRestClient
    {
        /// <summary>
        /// Fetches display-name captions for a library's metadata fields.
        /// </summary>
        /// <param name="accessToken">OAuth 2.0 Bearer token.</param>
        /// <param name="endpointUrl">Server endpoint (resolved from settings when null).</param>
        /// <param name="library">Library ID (e.g. "IMANAGE"). Passed as a path segment.</param>
        /// <param name="ct">Cancellation token.</param>
        /// <param name="locale">
        /// Preferred locale (e.g. 1033 for en-US). Passed as a query parameter so the server
        /// returns captions localised to that locale. Falls back to 1033 if the preferred locale
        /// returns no data.
        /// </param>
        /// <returns>A result whose Value maps field id to display name.</returns>
        public async Task<ImanageResponse<IReadOnlyDictionary<string, string>>> GetCaptionsAsync(
            string accessToken,
            string? endpointUrl,
            string library,
            CancellationToken ct,
            int locale = 0)
        {
            var baseUrl = await ResolveApiBaseUrlAsync(accessToken, endpointUrl, ct).ConfigureAwait(false);

            // 1033 is both the fallback and possibly the requested locale; deduplicating it avoids
            // a second identical request when the caller already asked for en-US. A locale of 0 is
            // still sent as-is first.
            var locales = locale == 1033
                ? new[] { 1033 }
                : new[] { locale, 1033 };

            Dictionary<string, string>? fetched = null;

            foreach (var currentLocale in locales)
            {
                // The library is inserted into the path without escaping, and limit caps one page
                // at 1000 captions; no further pages are requested.
                var url = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}libraries/{1}/captions?locale={2}&limit=1000",
                    baseUrl,
                    library,
                    currentLocale);

                using var request = CreateGetRequest(url, accessToken);
                using var response = await GetHttpClient().SendAsync(request, ct).ConfigureAwait(false);
                var content = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                    return FailureFromResponse<IReadOnlyDictionary<string, string>>(
                        "GetCaptions",
                        "Could not read the library's field names",
                        response,
                        content);

                var data = ParseCaptionsResponse(content);
                // Entries missing an id or caption, or with whitespace-only values, are dropped.
                // When the server repeats an id, the first caption seen wins, so the dictionary
                // never throws on duplicates.
                var result = data is null
                    ? null
                    : data.OfType<JObject>()
                          .Select(o => (Id: o["id"]?.ToString(), Caption: o["caption"]?.ToString()))
                          .Where(p => !string.IsNullOrWhiteSpace(p.Id) && !string.IsNullOrWhiteSpace(p.Caption))
                          .GroupBy(p => p.Id!, StringComparer.Ordinal)
                          .ToDictionary(g => g.Key, g => g.First().Caption!, StringComparer.Ordinal);

                // An empty result from the preferred locale is not final: the loop moves on to
                // 1033. A failed HTTP status, by contrast, returns at once without trying the
                // fallback.
                if (result is { Count: > 0 })
                    return ImanageResponse.Success<IReadOnlyDictionary<string, string>>(result);

                fetched = result;
            }

            // Reaching here means every locale produced no usable captions, so success is returned
            // with an empty map rather than a failure.
            return ImanageResponse.Success<IReadOnlyDictionary<string, string>>(fetched
                ?? new Dictionary<string, string>());
        }

        /// <summary>
        /// Resolves a document number to its immediate parent folder ID via the iManage REST API.
        /// </summary>
        /// <param name="accessToken">OAuth 2.0 Bearer token.</param>
        /// <param name="endpointUrl">Server endpoint (resolved from settings when null).</param>
        /// <param name="documentNumber">Document number (numeric).</param>
        /// <param name="libraryId">Library ID, e.g. "IMANAGE".</param>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>The parent folder ID on success, or a failure description.</returns>
        public async Task<ImanageResponse<int>> GetContainerIdAsync(
            string accessToken,
            string? endpointUrl,
            long documentNumber,
            string libraryId,
            CancellationToken ct)
        {
            var baseUrl = await ResolveApiBaseUrlAsync(accessToken, endpointUrl, ct).ConfigureAwait(false);

            var url = $"{baseUrl}libraries/{libraryId}/documents/parents";
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(new { document_ids = new long[] { documentNumber } });

            using var request = ImanageRestClient.CreatePostRequest(url, accessToken, new System.Net.Http.StringContent(json, Encoding.UTF8, "application/json"));
            using var response = await GetHttpClient().SendAsync(request, ct).ConfigureAwait(false);
            var body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                // Only the status code is logged here; the response body is not included in the
                // message.
                ImanageRestClient.Log.Error($"GetContainerId POST → HTTP {(int)response.StatusCode}");
                return ImanageResponse.Failure<int>($"Could not fetch parent folder (HTTP {(int)response.StatusCode})");
            }

            var parentData = Newtonsoft.Json.JsonConvert.DeserializeObject<ParentFoldersResponseData>(body)
                ?? new ParentFoldersResponseData();
            // The response may list relations for other documents, so the match is by document id
            // rather than taking the first entry. An empty or null body deserialises to an empty
            // list and lands in the failure below.
            var parentRel = parentData.Data.FirstOrDefault(r => r.DocumentId == documentNumber);
            if (parentRel is null)
                return ImanageResponse.Failure<int>($"No parent-folder relation returned for document {documentNumber}");

            return ImanageResponse.Success(parentRel.FolderId);
        }

        /// <summary>
        /// Resolves the authenticated user's customer ID, then POSTs to the iManage REST API
        /// to obtain a dialog token for the native app.
        /// </summary>
        /// <param name="accessToken">OAuth 2.0 Bearer token.</param>
        /// <param name="endpointUrl">Server endpoint (resolved from settings when null).</param>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>
        /// The dialog token string on success, or <c>null</c> if the customer ID cannot be resolved
        /// or the server request fails. Callers should fall back to the bare server URL when <c>null</c>.
        /// </returns>
        public async Task<string?> GetDialogTokenAsync(
            string accessToken,
            string? endpointUrl,
            CancellationToken ct)
        {
            var (customerId, _) = await this.GetUserInfoAsync(accessToken, endpointUrl, ct)
                                            .ConfigureAwait(false);

            // Without a customer id the dialog-token path cannot be built, so null is returned and
            // the caller falls back to the bare server URL.
            if (string.IsNullOrEmpty(customerId))
            {
                ImanageRestClient.Log.Warn("GetDialogToken: could not resolve customer ID.");
                return null;
            }

            // Unlike the other calls, this URL is built from the settings-based endpoint rather
            // than ResolveApiBaseUrlAsync.
            var url = $"{BuildApiBaseUrl(endpointUrl)}customers/{customerId}/dialog-tokens";
            ImanageRestClient.Log.Info("GetDialogToken: POST " + url);

            using var request = new HttpRequestMessage(HttpMethod.Post, url);
            // This request is built by hand and sends the token in the X-Auth-Token header instead
            // of going through the shared request helpers.
            request.Headers.Add("X-Auth-Token", accessToken);
            // The POST carries an empty JSON object as its body.
            request.Content = new StringContent("{}", Encoding.UTF8, "application/json");

            using var response = await GetHttpClient().SendAsync(request, ct).ConfigureAwait(false);
            var content = await response.Content
                                        .ReadAsStringAsync(ct)
                                        .ConfigureAwait(false);

            ImanageRestClient.Log.Info($"GetDialogToken: HTTP {(int)response.StatusCode}");

            if (!response.IsSuccessStatusCode)
            {
                ImanageRestClient.Log.Warn(
                    $"GetDialogToken failed: HTTP {(int)response.StatusCode} - {content}");
                return null;
            }

            ImanageRestClient.Log.Debug("GetDialogToken response received (" + content.Length + " chars).");
            // JObject.Parse throws on a body that is not a JSON object, so a malformed success
            // response surfaces as an exception rather than null. A missing or blank
            // data.dialog_token yields null.
            var token = JObject.Parse(content)["data"]?["dialog_token"]?.ToString();
            return string.IsNullOrWhiteSpace(token) ? null : token;
        }
    }
}
