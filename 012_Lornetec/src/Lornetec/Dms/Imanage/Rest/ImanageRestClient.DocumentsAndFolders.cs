/*
 * Each method resolves the API base URL through GetApiBaseUrl, builds a library-scoped URL and
 * sends an authenticated GET with GetRequestMessage and hClient(). Each turns an HTTP error into a
 * failure result instead of throwing. The download overload streams the body to a temp file,
 * copies it over outputPath and deletes the temp file. The metadata overload deserializes a
 * wrapped DocumentInfo. The two folder listings pass the body to ParseListResponse with a parser
 * chosen per endpoint.
 */
using System.Net;
using System.Net.Http;
using Lornetec.Dms.Imanage.Models;
using Lornetec.Json;

namespace Lornetec.Dms.Imanage.Rest;

public sealed partial class ImanageRestClient
{
    public async Task<ImanageResponse> GetDocument(
        string accessToken,
        string endpointUrl,
        string library,
        string resourceId,
        string outputPath,
        CancellationToken ct = default
    )
    {
        var baseUrl = await GetApiBaseUrl(accessToken, endpointUrl, ct).ConfigureAwait(false);

        var downloadUrl = $"{baseUrl}libraries/{library}/documents/{resourceId}/download";

        Log.Info($"GetDocument: GET {downloadUrl}");

        using var request = GetRequestMessage(downloadUrl, accessToken);
        using var response = await hClient().SendAsync(request, ct).ConfigureAwait(false);

        // Only exactly 200 counts as success here, so any other status, including other 2xx codes,
        // is reported as a failure, unlike the other methods, which test IsSuccessStatusCode.
        if (response.StatusCode != HttpStatusCode.OK)
        {
            // The body is read as text only on failure, so that the success path can still stream
            // it to disk.
            var errData = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            Log.Warn($"GetDocument: HTTP {(int)response.StatusCode} – {errData}");

            return FailureFromResponse<object>(
                $"download of document {resourceId} failed (HTTP {(int)response.StatusCode})",
                response,
                errData
            );
        }

        // Stream to a temp file first, then copy it into place.
        var tempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        try
        {
            // The nested await using blocks dispose both streams before File.Copy runs, so the
            // temp file is fully flushed and no longer held open when it is copied.
            await using (var stream = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false))
            await using (var output = File.Create(tempPath))
                await stream.CopyToAsync(output, ct).ConfigureAwait(false);

            // Overwrites any existing file at outputPath. If the copy throws, the catch below
            // reports failure; the temp file is deleted either way.
            File.Copy(tempPath, outputPath, overwrite: true);

            return ImanageResponse.Success();
        }
        catch (Exception ex) when (!ct.IsCancellationRequested)
        {
            // Because of the filter, an exception raised after ct is cancelled propagates to the
            // caller instead of becoming a Failure result; the finally block still runs in both
            // cases.
            Log.Error($"Failed to save downloaded document {resourceId}.", ex);
            return ImanageResponse.Failure($"Unable to copy file to destination: {resourceId} failed", false);
        }
        finally
        {
            // File.Delete does not throw when the file is absent, so this is harmless if
            // File.Create failed before creating the temp file.
            File.Delete(tempPath);
        }
    }

    /// <summary>
    /// Unlike the download overload, this returns metadata only and accepts any 2xx status as
    /// success.
    /// </summary>
    public async Task<ImanageResponse<IImanageDocumentInfo?>> GetDocument(
        string accessToken,
        string endpointUrl,
        string libId,
        string docId,
        CancellationToken ct = default
    )
    {
        var baseUrl = await GetApiBaseUrl(accessToken, endpointUrl, ct).ConfigureAwait(false);

        var documentUrl = $"{baseUrl}libraries/{libId}/documents/{docId}";

        using var request = GetRequestMessage(documentUrl, accessToken);
        using var response = await hClient().SendAsync(request, ct).ConfigureAwait(false);
        // The body is read before the status check, but on failure only the numeric status code
        // reaches the returned message.
        var data = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
            return ImanageResponse.Failure<IImanageDocumentInfo?>($"Could not find resource: {(int)response.StatusCode}", false);

        // The null-forgiving operator assumes the body parses; obj.Data itself may still be null,
        // which is why the result type is nullable.
        var obj = data.FromJson<ImanageRestResponse<DocumentInfo>>()!;
        return ImanageResponse.Success<IImanageDocumentInfo?>(obj.Data);
    }

    /// <summary>Lists the items directly contained in a folder.</summary>
    public async Task<ImanageResponse<WorkspaceChildInfo[]>> GetFolderChildren(
        string accessToken,
        string endpointUrl,
        string library,
        string folderId,
        CancellationToken ct = default
    )
    {
        var baseUrl = await GetApiBaseUrl(accessToken, endpointUrl, ct).ConfigureAwait(false);

        var childrenUrl = $"{baseUrl}libraries/{library}/folders/{folderId}/children";

        using var request = GetRequestMessage(childrenUrl, accessToken);
        using var response = await hClient().SendAsync(request, ct).ConfigureAwait(false);
        var data = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
            return BadRequestResult<WorkspaceChildInfo[]>("GetFolderChildren", "Could not list the folder's subfolders", response, data);

        // Children are parsed with ParseWorkspaceChildren, while the documents listing below uses
        // ParseFolderDocuments, even though both return WorkspaceChildInfo arrays.
        return ParseListResponse<WorkspaceChildInfo>("GetFolderChildren", response, data, ParseWorkspaceChildren);
    }

    /// <summary>Lists the documents in a folder.</summary>
    public async Task<ImanageResponse<WorkspaceChildInfo[]>> GetFolderDocuments(
        string accessToken,
        string endpointUrl,
        string library,
        string folderId,
        CancellationToken ct = default
    )
    {
        var baseUrl = await GetApiBaseUrl(accessToken, endpointUrl, ct).ConfigureAwait(false);

        // The query asks for up to 500 documents, and this method sends only this one request.
        var documentsUrl = $"{baseUrl}libraries/{library}/folders/{folderId}/documents?limit=500";

        using var request = GetRequestMessage(documentsUrl, accessToken);
        using var response = await hClient().SendAsync(request, ct).ConfigureAwait(false);
        var data = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
            return BadRequestResult<WorkspaceChildInfo[]>("GetFolderDocuments", "Could not list the folder's documents", response, data);

        return ParseListResponse<WorkspaceChildInfo>("GetFolderDocuments", response, data, ParseFolderDocuments);
    }
}
