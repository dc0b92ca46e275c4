using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Lornetec.Dms.Imanage.Config;
using Lornetec.Dms.Imanage.Models;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using HttpMethod = System.Net.Http.HttpMethod;

namespace Lornetec.Dms.Imanage.Rest
{
    /// <summary>
    /// Thin client for iManage's HTTP API.
    /// </summary>
    public sealed partial class ImanageRestClient
    {
        /// <summary>Computes the base URL for building HTTP requests.</summary>
        private async Task<string> GetEndpointUrlAsync(
            string accessToken, string? endpointUrl, CancellationToken ct)
        {
            var (customerIdStr, _) = await GetUserInfoAsync(accessToken, endpointUrl, ct)
                .ConfigureAwait(false);

            return !string.IsNullOrEmpty(customerIdStr)
                ? $"{ApiEndpointUrlWithoutVersion(endpointUrl)}customers/{customerIdStr}/"
                : ApiEndpointUrlWithoutVersion(endpointUrl);
        }

        private async Task<ImanageResponse<DocumentClassInfo[]>> GetDocumentClassesInternalAsync(
            string accessToken,
            string? endpointUrl,
            CancellationToken ct,
            string path,
            string call,
            string refusal)
        {
            var baseUrl = await GetEndpointUrlAsync(accessToken, endpointUrl, ct)
                .ConfigureAwait(false);

            using var request = CreateGetRequest(baseUrl + path, accessToken);

            using var resp = await GetHttpClient()
                .SendAsync(request, ct)
                .ConfigureAwait(false);
            var body = await resp.Content
#if NET
                .ReadAsStringAsync(ct)
#else
                .ReadAsStringAsync()
#endif
                .ConfigureAwait(false);

            return resp.IsSuccessStatusCode
                ? ParseSuccessResponse<DocumentClassInfo>(call, resp, body, ParseClasses)
                : AsFailure<DocumentClassInfo[]>(call, refusal, resp, body);
        }

        private async Task<ImanageResponse<WorkspaceChildInfo>> CreateWorkspaceFolderInternalAsync(
            string accessToken,
            string? endpointUrl,
            CancellationToken ct,
            string library,
            string workspaceId,
            string name)
        {
            var baseUrl = await GetEndpointUrlAsync(accessToken, endpointUrl, ct)
                .ConfigureAwait(false);

            const string call    = "CreateWorkspaceFolder";
            const string refusal = "Could not make the workspace's folder";
            var path = $"{baseUrl}libraries/{library}/workspaces/{workspaceId}/folders";

            var bodyJson = new JObject
            {
                ["name"]             = name,
                ["default_security"] = "inherit",
            }.ToString(Formatting.None);

            using var request = CreatePostRequest(
                path,
                accessToken,
                new StringContent(
                    bodyJson, Encoding.UTF8, "application/json"));

            using var resp = await GetHttpClient()
                .SendAsync(request, ct)
                .ConfigureAwait(false);
            var body = await resp.Content
#if NET
                .ReadAsStringAsync(ct)
#else
                .ReadAsStringAsync()
#endif
                .ConfigureAwait(false);

            if (!resp.IsSuccessStatusCode)
                return AsFailure<WorkspaceChildInfo>(call, refusal, resp, body);

            var parsed = ParseCreatedFolder(body);
            if (parsed is null)
            {
                const string parseError = "iManage answered in a form Lornetec does not read";
                return new ImanageFailure<WorkspaceChildInfo>
                {
                    ErrorMessage = parseError,
                    HttpStatus = (int)resp.StatusCode,
                    Operation = call,
                };
            }

            return ImanageResponse.Success(parsed);
        }

        private async Task<ImanageResponse> DeleteDocumentInternalAsync(
            string accessToken,
            string? endpointUrl,
            CancellationToken ct,
            string library,
            string documentId)
        {
            var baseUrl = await GetEndpointUrlAsync(accessToken, endpointUrl, ct)
                .ConfigureAwait(false);

            var path = $"{baseUrl}libraries/{library}/documents/{documentId}";

            using var request = new HttpRequestMessage(HttpMethod.Delete, path);
            request.Headers.Authorization =
                new AuthenticationHeaderValue("Bearer", accessToken);

            using var resp = await GetHttpClient()
                .SendAsync(request, ct)
                .ConfigureAwait(false);

            if (resp.IsSuccessStatusCode)
                return ImanageResponse.Success();

            var body = await resp.Content
#if NET
                .ReadAsStringAsync(ct)
#else
                .ReadAsStringAsync()
#endif
                .ConfigureAwait(false);

            return AsFailure<object>(
                "DeleteDocument", $"delete of document {documentId} failed", resp, body);
        }
    }
}
