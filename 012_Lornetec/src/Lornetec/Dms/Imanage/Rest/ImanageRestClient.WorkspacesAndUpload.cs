/*
 * Reads a workspace's header, its top-level children and a document's version list from the
 * iManage REST API, and uploads a local file with a JSON profile as a new document. Each public
 * method first resolves the customer base URL through EnsureCustomerBaseUrlAsync, appends a
 * library-scoped path, sends a bearer-authenticated request and reads the whole body as text
 * before checking the status. A non-success status becomes a failure response built by shared
 * helpers. The upload path also turns transport errors into retriable failures.
 */
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Dms.Imanage.Http;
using Lornetec.Dms.Imanage.Models;
using Lornetec.Json;

namespace Lornetec.Dms.Imanage.Rest;

public sealed partial class ImanageRestClient
{
    /// <summary>
    /// GET …/libraries/{libraryId}/workspaces/{workspaceId} - workspace header info.
    /// </summary>
    public async Task<ImanageResponse<WorkspaceInfo?>> GetWorkspaceAsync(
        string accessToken,
        string endpointUrl,
        string library,
        string workspaceId,
        CancellationToken ct = default)
    {
        // Path segments are appended straight onto this value, so it must end in '/' for the
        // resulting URL to be well formed.
        string baseUrl = await EnsureCustomerBaseUrlAsync(accessToken, endpointUrl, ct)
            .ConfigureAwait(false);
        string url = baseUrl
            + "libraries/" + library
            + "/workspaces/" + workspaceId;

        using var request = CreateGetRequest(url, accessToken);

        using HttpResponseMessage response = await GetHttpClient().SendAsync(request, ct)
            .ConfigureAwait(false);
        // The body is read before the status check so the same text serves both the failure log
        // and the parser.
        string body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            return LogAndReturnFailGenericWithHttpStr<WorkspaceInfo?>(
                "GetWorkspace",
                "Workspace read failed",
                response,
                body);
        }

        // A success status whose body ParseWorkspace cannot read yields null, which is reported
        // below as its own failure and keeps the HTTP status.
        WorkspaceInfo? data = ParseWorkspace(body);

        // The cast gives both branches of the conditional the common ImanageResponse type.
        return data is null ? new ImanageFailure<WorkspaceInfo?>
                {
                    ErrorMessage = "iManage answered in a form Lornetec does not read",
                    HttpStatus = (int)response.StatusCode,
                    Operation = "GetWorkspace",
                }
            : (ImanageResponse<WorkspaceInfo?>)ImanageResponse.Success(data);
    }

    /// <summary>
    /// GET the folders and files filed directly in a workspace - its top-level
    /// contents.
    /// </summary>
    /// <remarks>
    /// <c>…/libraries/{lib}/workspaces/{id}/children</c> lists one level.
    /// </remarks>
    public async Task<ImanageResponse<WorkspaceChildInfo[]?>> GetWorkspaceChildrenAsync(
        string accessToken,
        string endpointUrl,
        string library,
        string workspaceId,
        CancellationToken ct = default)
    {
        string baseUrl = await EnsureCustomerBaseUrlAsync(accessToken, endpointUrl, ct)
            .ConfigureAwait(false);
        string url = baseUrl
            + "libraries/" + library
            + "/workspaces/" + workspaceId
            + "/children";

        using var request = CreateGetRequest(url, accessToken);

        using HttpResponseMessage response = await GetHttpClient().SendAsync(request, ct)
            .ConfigureAwait(false);
        string body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);

        // Element parsing is handed to ParseArrayResponse with ParseWorkspaceChildren as the
        // per-item parser, and only one level of the workspace is listed.
        return response.IsSuccessStatusCode
            ? ParseArrayResponse<WorkspaceChildInfo>(
                "GetWorkspaceChildren",
                response,
                body,
                ParseWorkspaceChildren)
            : LogAndReturnFailGenericWithHttpStr<WorkspaceChildInfo[]?>(
                "GetWorkspaceChildren",
                "Could not list the workspace's folders",
                response,
                body);
    }

    /// <summary>
    /// GET …/libraries/{lib}/documents/{docNum}/versions - the document's versions.
    /// </summary>
    public async Task<ImanageResponse<ImanageVersionInfo[]?>> GetDocumentVersionsAsync(
        string accessToken,
        string endpointUrl,
        ImanageFileDescriptor document,
        CancellationToken ct = default)
    {
        string baseUrl = await EnsureCustomerBaseUrlAsync(accessToken, endpointUrl, ct).ConfigureAwait(false);
        // The query asks for at most 100 versions, and no further pages are requested, so only
        // what this single response holds is returned.
        string url = $"{baseUrl}libraries/{document.Library}/documents/{document.ResourceId}/versions?limit=100";

        using var request = CreateGetRequest(url, accessToken);
        using HttpResponseMessage response = await GetHttpClient().SendAsync(request, ct).ConfigureAwait(false);
        string body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            // Unlike the workspace reads, this failure puts the numeric status into the message,
            // for example "Could not find resource: 404".
            return CreateHttpFailure<ImanageVersionInfo[]?>(
                $"Could not find resource: {(int)response.StatusCode}",
                response,
                body);
        }

        // Whatever the wrapper's Data holds is returned as the success value, and a
        // deserialization exception is not caught here.
        ImanageRestResponseData<ImanageVersionInfo> wrapper =
            JsonExtensions.FromJson<ImanageRestResponseData<ImanageVersionInfo>>(body);
        return ImanageResponse.Success(wrapper.Data);
    }

    /// <summary>
    /// Uploads a local file with its JSON profile into a library folder:
    /// POST …/libraries/{lib}/folders/{folderId}/documents.
    /// </summary>
    public async Task<ImanageResponse<ImanageSimplifiedDocument>> UploadDocumentAsync(
        string accessToken,
        string endpointUrl,
        string libraryId,
        string folderId,
        string jsonProfile,
        string localFilePath,
        CancellationToken ct = default)
    {
        string baseUrl = await EnsureCustomerBaseUrlAsync(
            accessToken, endpointUrl, ct).ConfigureAwait(false);
        string url = $"{baseUrl}libraries/{libraryId}/folders/{folderId}/documents";

        // The instance's _httpClient is passed to the static helper, which falls back to the
        // shared transport client when it is null.
        return await PostFileWithProfileAsync(
                accessToken, url, endpointUrl, libraryId, jsonProfile, localFilePath, ct, _httpClient)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// POSTs a multipart body holding the JSON profile ("profile") and the file bytes ("myFile"),
    /// then builds the web link of the created document.
    /// </summary>
    private static async Task<ImanageResponse<ImanageSimplifiedDocument>> PostFileWithProfileAsync(
        string accessToken,
        string url,
        string endpointUrl,
        string libraryId,
        string jsonProfile,
        string localFilePath,
        CancellationToken ct,
        HttpClient? http)
    {
        HttpResponseMessage response;

        Log.Info("PostFileWithProfile: POST " + url);
        Log.Info("PostFileWithProfile: profile=" + jsonProfile);
        Log.Info("PostFileWithProfile: file=" + localFilePath);

        using var formData = new MultipartFormDataContent();

        // The profile part is sent as UTF-8 bytes labelled application/json under the form name
        // "profile".
        var profilePart = new ByteArrayContent(Encoding.UTF8.GetBytes(jsonProfile));
        profilePart.Headers.ContentType = new MediaTypeHeaderValue("application/json");
        formData.Add(profilePart, "profile");

        using FileStream fileStream = File.OpenRead(localFilePath);

        var fileContent = new StreamContent(fileStream);
        fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        formData.Add(fileContent, "myFile", Path.GetFileName(localFilePath));

        // Each part's disposition and content type are logged so a rejected upload can be matched
        // against what was actually sent.
        foreach (HttpContent part in formData)
        {
            Log.Info($"PostFileWithProfile part: Disposition=[{part.Headers.ContentDisposition}] Type=[{part.Headers.ContentType}]");
        }

        using var request = new HttpRequestMessage(HttpMethod.Post, url);
        request.Content = formData;
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

        string body;
        try
        {
            // When no client is passed, the shared ImanageHttpTransport client is used.
            response = await (http ?? ImanageHttpTransport.Client).SendAsync(request, ct).ConfigureAwait(false);
            body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is HttpRequestException or SocketException or IOException or OperationCanceledException)
        {
            // OperationCanceledException is in the filter, so cancelling through ct also comes
            // back as a retriable failure rather than an exception.
            Log.Error("PostFileWithProfile: transport failure for POST " + url + ".", ex);
            return ImanageResponse.Failure<ImanageSimplifiedDocument>(
                "iManage upload could not reach the server: " + ex.Message,
                retriable: true);
        }

        // The response is declared outside the try block so it is disposed here only on the path
        // where sending succeeded.
        using (response)
        {
            // Only 200, 201, 202 and 204 count as success, so a 201 Created passes while a 302 or
            // 400 fails; the log gets the full body and the message gets a truncated one.
            if (!Array.Exists(new[] { 200, 201, 202, 204 }, code => code == (int)response.StatusCode))
            {
                Log.Error($"PostFileWithProfile: HTTP {(int)response.StatusCode} – {body}");
                return CreateHttpFailure<ImanageSimplifiedDocument>(
                    $"iManage rejected the upload (HTTP {(int)response.StatusCode}): {Truncate(body)}",
                    response,
                    body);
            }

            // If no id can be extracted, the link falls back to the endpoint root; with endpoint
            // "E/" and id "X" it becomes "E/work/link/d/X".
            string? docId = ExtractDocumentId(body, url, response);
            string link = string.IsNullOrWhiteSpace(docId)
                ? endpointUrl.TrimEnd('/')
                : endpointUrl.TrimEnd('/') + "/work/link/d/" + docId;

            Log.Info("PostFileWithProfile: success, doc=" + docId);
            // A null id is stored as an empty string, so callers must check for emptiness rather
            // than null.
            return ImanageResponse.Success(
                new ImanageSimplifiedDocument(docId ?? string.Empty, link, libraryId));
        }
    }
}
