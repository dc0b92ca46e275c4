/*
 * Reads libraries, the user's My Matters, the preferred library, recent workspaces and document
 * versions from the Work REST API with authenticated GET requests. Each method builds a URL, sends
 * it through the shared HTTP client with the access token, reads the body as a string, and turns
 * the status and payload into an ImanageResponse, a null or a pair of nulls. GetLibrariesAsync
 * first calls GetUserInfoAsync to find the customer ID. GetUserInfoAsync and
 * GetPreferredLibraryAsync both read the API root at endpointUrl plus "/api". The methods differ
 * in how failures surface: wrapped results, nulls, or thrown exceptions.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Dms.Imanage.Models;
using Lornetec.Json;
using log4net;
using Newtonsoft.Json.Linq;

namespace Lornetec.Dms.Imanage.Rest;

public sealed partial class ImanageRestClient
{
    public async Task<ImanageResponse<LibraryInfo[]>> GetLibrariesAsync(
        string accessToken,
        string endpointUrl,
        CancellationToken ct)
    {
        // Lists the libraries the authenticated user is a member of.
        // The customer ID must first be resolved from the user information at the API root.
        var (customerId, _) = await GetUserInfoAsync(accessToken, endpointUrl, ct).ConfigureAwait(false);

        // With customer "42" the path ends in customers/42/libraries, and without a customer ID it
        // ends in libraries.
        var endpoint = !string.IsNullOrEmpty(customerId)
            ? $"{GetApiBaseUrl(endpointUrl)}customers/{customerId}/libraries"
            : $"{GetApiBaseUrl(endpointUrl)}libraries";

        if (string.IsNullOrEmpty(customerId))
            _log.Warn("GetLibraries: could not resolve customer ID, falling back to non-customer-scoped URL.");

        _log.Info($"GetLibraries: GET {endpoint}");

        using HttpRequestMessage request = CreateGetRequestMessage(endpoint, accessToken);
        using HttpResponseMessage response = await GetHttpClient().SendAsync(request, ct).ConfigureAwait(false);
        // The body is read before the status check so that the failure log below can include it.
        string payload = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);

        _log.Info($"GetLibraries: HTTP {(int)response.StatusCode}, body length={payload.Length}");

        if (!response.IsSuccessStatusCode)
        {
            _log.Warn($"GetLibraries failed: HTTP {(int)response.StatusCode} - {payload}");
            // The returned message carries only the status code, and the response body goes only
            // to the log.
            return ImanageResponse.Failure<LibraryInfo[]>(
                $"Could not list libraries: {(int)response.StatusCode}", false);
        }

        _log.Debug($"GetLibraries response: {payload}");

        // The Work REST API wraps payloads in { "data": { ... } } envelope.
        var root = JObject.Parse(payload);
        // There is no try block here, so a payload that is not a JSON object makes JObject.Parse
        // throw to the caller, and a data value that is not an array makes ToObject throw.
        var dataToken = root["data"];

        // A missing data property, or a JSON null, gives an empty array instead of a failure.
        LibraryInfo[] libraries = dataToken?.ToObject<LibraryInfo[]>() ?? Array.Empty<LibraryInfo>();

        _log.Info($"GetLibraries: parsed {libraries.Length} library entries: [{string.Join(", ", libraries.Select(lib => lib.Id))}]");

        return ImanageResponse.Success(libraries);
    }

    public async Task<ImanageResponse<string[]>> GetMyMattersAsync(
        string accessToken,
        string endpointUrl,
        string library,
        string userId,
        CancellationToken ct)
    {
        string customerApiBase = await GetCustomerApiBaseAsync(accessToken, endpointUrl, ct).ConfigureAwait(false);

        // libraries/{libraryId}/users/{userId}/my-matters/children
        // returns the matters owned by a user (root-level children of "My-Matters").
        using HttpRequestMessage request = CreateGetRequestMessage(
            $"{customerApiBase}libraries/{library}/users/{Uri.EscapeDataString(userId)}/my-matters/children",
            accessToken);
        using HttpResponseMessage response = await GetHttpClient().SendAsync(request, ct).ConfigureAwait(false);
        string payload = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);

        // This is checked before IsSuccessStatusCode, because otherwise a 404 would become a
        // failure; here it becomes a successful empty list.
        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            return ImanageResponse.Success(Array.Empty<string>());
        }

        return !response.IsSuccessStatusCode
            ? CreateHttpFailure<string[]>("GetMyMatters", "Could not read your My Matters", response, payload)
            : CreateHttpSuccess("GetMyMatters", response, payload, ParseMyMatters);
    }

    public async Task<string?> GetPreferredLibraryAsync(
        string accessToken,
        string endpointUrl,
        CancellationToken ct)
    {
        try
        {
            var endpointBaseUrl = endpointUrl.TrimEnd('/') + "/api";

            using HttpRequestMessage request = CreateGetRequestMessage(endpointBaseUrl, accessToken);
            using HttpResponseMessage response =
                await GetHttpClient().SendAsync(request, ct).ConfigureAwait(false);

            // A non-success status gives null without reading the body or writing a log entry.
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            string payload = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            var root = JObject.Parse(payload);

            // If any level of data.user.preferred_library is missing, the result is null rather
            // than an exception.
            var preferredLibrary = root["data"]?["user"]?["preferred_library"]?.ToString();
            // A blank or whitespace-only value counts as having no preference.
            return string.IsNullOrWhiteSpace(preferredLibrary) ? null : preferredLibrary;
        }
        catch (Exception ex) when (!ct.IsCancellationRequested)
        {
            // The filter lets exceptions thrown after cancellation propagate, while other send or
            // parse errors become null.
            _log.Warn("GetPreferredLibrary failed while parsing response.", ex);
            return null;
        }
    }

    public async Task<ImanageResponse<WorkspaceInfo[]>> GetRecentWorkspacesAsync(
        string accessToken,
        string endpointUrl,
        string library,
        int limit,
        CancellationToken ct)
    {
        // FormattableString.Invariant below formats limit without culture rules, so a limit of 10
        // always gives "?limit=10".
        string customerApiBase = await GetCustomerApiBaseAsync(accessToken, endpointUrl, ct).ConfigureAwait(false);

        // libraries/{libraryId}/recent-workspaces?limit=N returns the user's recently used workspaces.
        var endpoint = FormattableString.Invariant(
            $"{customerApiBase}libraries/{library}/recent-workspaces?limit={limit}");

        using HttpRequestMessage request = CreateGetRequestMessage(endpoint, accessToken);
        using HttpResponseMessage response = await GetHttpClient().SendAsync(request, ct).ConfigureAwait(false);
        string payload = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);

        // A non-success status becomes a failure built from the operation name, the user message,
        // the response and the payload, and success hands the payload to ParseWorkspaces.
        return !response.IsSuccessStatusCode
            ? CreateHttpFailure<WorkspaceInfo[]>("GetRecentWorkspaces", "Could not read your recent workspaces", response, payload)
            : CreateHttpSuccess("GetRecentWorkspaces", response, payload, ParseWorkspaces);
    }

    /// <summary>
    /// Returns the customer and user IDs from the API root, with both set to null when any step
    /// fails, so callers must handle nulls rather than exceptions.
    /// </summary>
    private async Task<(string? CustomerId, string? UserId)> GetUserInfoAsync(
        string accessToken,
        string endpointUrl,
        CancellationToken ct)
    {
        var endpointBaseUrl = endpointUrl.TrimEnd('/') + "/api";

        try
        {
            using HttpRequestMessage request = CreateGetRequestMessage(endpointBaseUrl, accessToken);
            using HttpResponseMessage response =
                await GetHttpClient().SendAsync(request, ct).ConfigureAwait(false);

            string payload = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                _log.Warn($"GetUserInfo failed: HTTP {(int)response.StatusCode} - {payload}");
                return (null, null);
            }

            // An empty or whitespace body would make JObject.Parse throw, so it is rejected here
            // with its own log message.
            if (string.IsNullOrWhiteSpace(payload))
            {
                _log.Warn("GetUserInfo failed: empty response body.");
                return (null, null);
            }

            var root = JObject.Parse(payload);

            var customerId = root["data"]?["user"]?["customer_id"]?.ToString();
            // user_id is preferred, and id is used only when user_id is absent.
            var userId = (root["data"]?["user"]?["user_id"] ?? root["data"]?["user"]?["id"])?.ToString();

            // Blank strings are returned as null, so callers only need to check for null.
            return (
                string.IsNullOrWhiteSpace(customerId) ? null : customerId,
                string.IsNullOrWhiteSpace(userId) ? null : userId);
        }
        catch (Exception ex) when (!ct.IsCancellationRequested)
        {
            // This covers network errors as well as parse errors, because the try block also wraps
            // the send; cancellation still propagates.
            _log.Warn("GetUserInfo failed while parsing response.", ex);
            return (null, null);
        }
    }

    public async Task<ImanageResponse<ImanageVersionInfo[]>> ListSmartDocVersionsAsync(
        string accessToken,
        string endpointUrl,
        ImanageFileDescriptor document,
        CancellationToken ct)
    {
        // Unlike the other methods, this catch has no cancellation filter, so even a cancellation
        // ends up as a failure response.
        try
        {
            // The URL comes from the descriptor's LibraryId and DocumentId plus the "versions"
            // segment.
            var endpoint = CreateDocumentApiEndpoint(endpointUrl, document.LibraryId, document.DocumentId, "versions");

            using HttpRequestMessage request = CreateGetRequestMessage(endpoint, accessToken);

            using HttpResponseMessage response = await GetHttpClient().SendAsync(request, ct).ConfigureAwait(false);
            string payload = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                return CreateHttpFailure<ImanageVersionInfo[]>("ListSmartDocVersions", "Could not list document versions", response, payload);
            }

            return CreateHttpSuccess("ListSmartDocVersions", response, payload, ParseVersions);
        }
        catch (Exception ex)
        {
            // The exception message and the exception itself both go into the failure, so callers
            // can see the cause.
            return ImanageResponse.Failure<ImanageVersionInfo[]>(ex.Message, ex);
        }
    }
}
