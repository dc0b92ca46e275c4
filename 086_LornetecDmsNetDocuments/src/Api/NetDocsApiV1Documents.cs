using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.NetDocuments.Models;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using Newtonsoft.Json;
namespace Lornetec.Dms.NetDocuments.Api;

public class NetDocsApiV1Documents
{
    private readonly INetDocsSession _session;
    private readonly HttpClient       _httpClient;

    private static readonly ILog Log = LogManager.GetLogger(typeof(NetDocsApiV1Documents));

    public NetDocsApiV1Documents(INetDocsSession session, HttpClient httpClient)
    {
        _session    = session;
        _httpClient = httpClient;
    }

    /// <summary>Base URL for v1 document endpoints together with url path</summary>
    /// <returns> e.g. "https://api.netdocuments.com/v1/Document/"</returns>
    private string BaseUrl() => NetDocsSessionHelper.ApplicationUrl(_session) + "/v1/Document/";

    /// <summary>Get version info for a specific document version</summary>
    /// <remarks>
    /// Used to resolve lornetec document versioning
    /// </remarks>
    /// <param name="docId">NetDocuments document Id property</param>
    /// <param name="versionNumber">NetDocuments version number field</param>
    /// <returns>VersionInfo read into local data structure</returns>
    public async Task<NetDocsDocumentVersion?> GetVersionInfoAsync(string docId, int versionNumber)
    {
        try
        {
            // getVersions=false asks for this one version's info only, so the reply maps onto a
            // single NetDocsDocumentVersion.
            string url = $"{BaseUrl()}{docId}/{versionNumber}/info?getVersions=false";
            using HttpResponseMessage response = await NetDocsApiHelper.ExecuteWithRetryOnUnauthorizedAsync(
                _httpClient,
                _session,
                () => new HttpRequestMessage(HttpMethod.Get, url)
                {
                    Headers = { Accept = { new MediaTypeWithQualityHeaderValue("application/json") } }
                }).ConfigureAwait(false);
            
            // A non-success status throws HttpRequestException, which the catch below turns into a
            // logged warning and a null result.
            response.EnsureSuccessStatusCode();
            string responseJson = await response.Content.ReadAsStringAsync()
                .ConfigureAwait(false);
            // Deserializing JSON text "null" also gives null, so callers must treat null as both
            // "not found" and "request failed".
            return JsonConvert.DeserializeObject<NetDocsDocumentVersion>(responseJson);
        }
        catch (HttpRequestException e)
        {
            Log.Warn($"Failed to fetch version info for {docId} v{versionNumber}", e);
        }

        return null;
    }

    /// <summary>Get the VersionReal label of a document version.</summary>
    /// <remarks>
    /// This is used to work out the version Lornetec should be comparing
    /// </remarks>
    /// <param name = "docId"> The NetDocuments document Id property </param>
    /// <param name = "versionNumber"> The NetDocuments version number field </param>
    /// <returns> The version label, or null</returns>
    public async Task<string?> GetVersionLabelAsync(string docId, int versionNumber)
    {
        NetDocsDocumentVersion? info = await GetVersionInfoAsync(docId, versionNumber).ConfigureAwait(false);
        // Failure of the lookup and a missing label both come back as null; callers cannot tell
        // them apart.
        if (info == null)
        {
            return null;
        }

        return info.VersionReal;
    }

    /// <summary>
    /// <para>Function takes a document's ID and returns the list of all Document Versions</para>
    /// </summary>
    /// <param name="docId">The required document object</param>
    /// <returns>List of <see cref="NetDocsDocumentVersion"/></returns>
    public async Task<List<NetDocsDocumentVersion>?> GetDocumentVersionListAsync(string docId)
    {
        try
        {
            string url = $"{BaseUrl()}{docId}/versionList";
            using HttpResponseMessage response = await NetDocsApiHelper.ExecuteWithRetryOnUnauthorizedAsync(
                _httpClient,
                _session,
                () => new HttpRequestMessage(HttpMethod.Get, url)
                {
                    Headers = { Accept = { new MediaTypeWithQualityHeaderValue("application/json") } }
                }).ConfigureAwait(false);

            response.EnsureSuccessStatusCode();
            string responseJson = await response.Content.ReadAsStringAsync()
                .ConfigureAwait(false);
            DocumentVersionResponse? responseObject = JsonConvert.DeserializeObject<DocumentVersionResponse>(responseJson);

            // A body that deserializes to null yields null, while a parsed reply still passes on
            // DocVersions as it stands.
            if (responseObject != null)
            {
                return responseObject.DocVersions;
            }
        }
        catch (HttpRequestException e)
        {
            Log.Error(e);
        }

        return null;
    }
    
    /// <summary>Download a document from Netdocuments, and save it in a temp file named after the document id and version</summary>
    /// <returns>LocalFile pointing at the temporary file</returns>
    public async Task<LocalFile> DownloadDocumentAsync(string docId, int? versionId)
    {
        try
        {
            // With no version, the URL ends at the document id; with version 3 it becomes
            // ".../{docId}/3".
            string version = versionId == null ? "" : $"/{versionId }";
            string url = $"{BaseUrl()}{docId}{version}";


            using HttpResponseMessage response =
                await NetDocsApiHelper.ExecuteWithRetryOnUnauthorizedAsync(_httpClient, _session,
                    ()=> new HttpRequestMessage(HttpMethod.Get, url)
                ).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            byte[]? responseBytes = await response.Content.ReadAsByteArrayAsync()
                .ConfigureAwait(false);

            if (responseBytes == null)
            {
                throw new InputFileException("Downloaded empty file from NetDocuments");
            }
            // The temp file name carries the id and version, e.g. "ABC 3.tmp", or "ABC (null).tmp"
            // for the unversioned download; invariant culture keeps digits stable across locales.
            TempFile localFile 
                = (await TempFileFactory.Default.FromBytesAsync(FileName.Parse($"{docId} {versionId?.ToString(CultureInfo.InvariantCulture) ?? "(null)"}.tmp"), responseBytes).ConfigureAwait(false));

            return new LocalFile(localFile.FilePath);
        }
        catch (HttpRequestException e)
        {
            Log.Error(e);
            throw new InputFileException("Could not download file from NetDocuments", e);
        }
    }

    public async Task<NetDocsDocumentInfo?> GetDocumentInfoAsync(string docId)
    {
        try
        {
            var url = $"{BaseUrl()}{docId}/info";
            using HttpResponseMessage response = await NetDocsApiHelper.ExecuteWithRetryOnUnauthorizedAsync(
                _httpClient,
                _session,
                () => new HttpRequestMessage(HttpMethod.Get, url)
                {
                    Headers = { Accept = { new MediaTypeWithQualityHeaderValue("application/json") } }
                }).ConfigureAwait(false);

            response.EnsureSuccessStatusCode();
            string? responseJson =
                await response.Content.ReadAsStringAsync()
                    .ConfigureAwait(false);

            // The whole JSON body is logged at Info level on every call.
            Log.Info(responseJson);
            if (responseJson == null)
            {
                Log.Warn("empty content from nd API");
                return null;
            }
            return JsonConvert.DeserializeObject<NetDocsDocumentInfo>(responseJson);
        }
        catch (HttpRequestException e)
        {
            Log.Error(e);
        }

        return null;
    }
}
