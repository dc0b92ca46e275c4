using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Dms.Imanage.Http;
using Lornetec.Dms.Imanage.Models;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Lornetec.Utilities;
using Lornetec.Utilities.NetStandard.Extensions;



namespace Lornetec.Dms.Imanage.Rest
{
    /// <summary>
    /// iManage Work REST API v2 client. Authenticates with a session access token
    /// resolved by the caller; the base URL is passed with each call.
    /// </summary>
    public sealed partial class ImanageRestClient
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ImanageRestClient));

        private readonly HttpClient _http;

        private static readonly string[] _names;

        private static readonly Regex _pattern;

        public ImanageRestClient()
        {
        }

        internal ImanageRestClient(HttpClient http)
        {
            _http = http;
        }

        private HttpClient Http =>
            _http ?? ImanageHttpTransport.Client;

        /// <summary>The API root for a given cloud base URL.</summary>
        private static string ApiRoot(string cloudBase)
        {
            return $"{cloudBase.TrimEnd('/')}/work/api/v2/";
        }

        /// <summary>A trimmed, whitespace-collapsed prefix of a response body — error diagnostics only.</summary>
        private static string Snippet(string body)
        {
            if (string.IsNullOrWhiteSpace(body))
                return string.Empty;

            // Whitespace runs collapse to single spaces before the cut at 300 characters, so line
            // breaks don't waste the budget.
            return Regex.Replace(body, @"\s+", " ").Trim().Truncate(300);
        }

        // A fresh request per attempt — one retried request can't be sent twice.
        private static HttpRequestMessage Get(string url, string accessToken) => new(HttpMethod.Get, url)
        {
            Headers = { Authorization = new AuthenticationHeaderValue("Bearer", accessToken) }
        };

        private static HttpRequestMessage Post(string url, string accessToken, HttpContent content) => new(HttpMethod.Post, url)
        {
            Content = content,
            Headers = { Authorization = new AuthenticationHeaderValue("Bearer", accessToken) }
        };

        /// <summary>
        /// GETs a document's version list and returns the raw body. The transport refuses a body-less
        /// 200 as <see cref="ImanageFailureKind.EmptyResponse"/>, so callers can't mistake one for an
        /// empty list.
        /// </summary>
        private async Task<string> GetVersionsJsonAsync(string accessToken, string endpointUrl, ImanageOperationContext operation, CancellationToken ct)
        {
            string url =
                $"{ApiRoot(endpointUrl)}document_revisions/{operation.System!}/{operation.DocId}?{ImanageMutationParts.Fields}=versions";

            return (await Http.SendApiAsync(url, t => Get(url, t), accessToken, operation, ct)).Body!;
        }

        #region Document profile

        /// <summary>Reads a document's profile (its custom attributes) via <c>GET .../document_revisions/{libId}/{docId}?fields=profile</c>.</summary>
        public async Task<ImanageResponse<IImanageDocumentInfo>> GetDocumentProfileAsync(
            string accessToken, string endpointUrl, string libId, string docId, CancellationToken ct = default)
        {
            string url =
                $"{ApiRoot(endpointUrl)}document_revisions/{ImanageResponse.Encode(libId)}/{ImanageResponse.Encode(docId)}?{ImanageMutationParts.Fields}=profile";

            // No retry on purpose — see SendApiNoRetryAsync.
            return await Http.SendApiNoRetryAsync(
                url,
                t => Get(url, t),
                accessToken,
                new(nameof(GetDocumentProfileAsync), build: env => ImanageMutationParts.Uri("document_revisions", env, libId ?? "", docId ?? "")),
                ct,
                json => ImanageDocumentInfo.Parse(JToken.Parse(json)["data"]!["profile"] as JObject)!);
        }

        #endregion

        #region Versions

        /// <summary>Lists a document's versions, plus the outcome of the follow-up can-create-version limit check.</summary>
        public async Task<ImanageResponse<ImanageVersionInfo[]>> GetVersionsAsync(
            string accessToken, string endpointUrl, ImanageFileDescriptor document, CancellationToken ct = default)
        {
            // Asking for limits=1 is what makes the response carry data.limits.can_create_version,
            // read further down.
            ImanageOperationContext operation = new(nameof(GetVersionsAsync), document)
            {
                Uri = { [ImanageMutationParts.Limits] = "1" }
            };

            string json = await GetVersionsJsonAsync(accessToken, endpointUrl, operation, ct);

            try
            {
                JToken root = JToken.Parse(json);

                // A body without data.versions yields an empty array, not a failure.
                JArray versions =
                    root["data"]?["versions"] as JArray ?? new JArray();

                ImanageVersionInfo[] infos =
                    versions.OfType<JObject>().Select(ImanageVersionInfo.Parse).ToArray()!;

                // Only a JSON boolean counts; a missing limits block, a string "true" or a null
                // all leave CanUploadNewVersion as null, meaning unknown rather than refused.
                bool? canUpload =
                    (root["data"]?["limits"]?["can_create_version"] as JValue)?.Value is bool value
                        ? value
                        : null;

                ImanageResponse<ImanageVersionInfo[]> response =
                    ImanageResponse.Success(infos);

                response.CanUploadNewVersion = canUpload;

                return response;
            }
            catch (JsonReaderException)
            {
                if (operation.Doc!.IsPersonalWorkspace)
                {
                    _logger.Info("GetVersions [PersonalWorkspaceCheckfailed]");

                    return ImanageResponse.Error<ImanageVersionInfo[]>(
                        $"the document's version list could not be read (Work v2 returns 405): {Snippet(json)}",
                        errorCode: ((int)HttpStatusCode.MethodNotAllowed).ToString());
                }

                throw;
            }
        }

        #endregion

        #region Document delete

        /// <summary>
        /// Deletes a whole document (all versions) via <c>DELETE .../documents/{library}/{documentId}</c>.
        /// <c>403</c> means the operator lacks delete-document rights.
        /// </summary>
        public async Task<ImanageResponse> DeleteDocumentAsync(
            string accessToken, string endpointUrl, string library, string documentId, CancellationToken ct = default)
        {
            string url = $"{ApiRoot(endpointUrl)}documents/{library}/{documentId}";

            // No retry — a DELETE that succeeded but whose response was lost isn't safe to re-send.
            return await Http.SendApiNoRetryAsync(
                url,
                requestFactory: t => new HttpRequestMessage(HttpMethod.Delete, url)
                {
                    Headers = { Authorization = new AuthenticationHeaderValue("Bearer", t) }
                },
                accessToken,
                new(nameof(DeleteDocumentAsync), build: env => ImanageMutationParts.Uri("documents", env, library ?? "", documentId ?? "")),
                ct,
                _ => true);
        }

        #endregion

        #region Document download

        /// <summary>Downloads a document version to <paramref name="outputPath"/>.</summary>
        public async Task<ImanageResponse> GetDocumentAsync(
            string accessToken, string endpointUrl, string resourceId, string library, string outputPath, CancellationToken ct = default)
        {
            // Work v2 document download — same host and Bearer token as the other
            // document calls. Streamed to a file, so the document is never
            // buffered whole in memory.
            string downloadUrl = $"{ApiRoot(endpointUrl)}document_revisions/{library}/{resourceId}?{ImanageMutationParts.Download}={FileType.Native}";

            return await Http.DownloadAuthorizedAsync(downloadUrl, accessToken, outputPath, ct);
        }

        #endregion

        #region Document container (folder) lookup

        /// <summary>
        /// Resolves a document's container workspace via a <c>name</c> metadata search.
        /// </summary>
        public async Task<ImanageResponse<int>> GetContainerIdAsync(
            string accessToken, string endpointUrl, string libraryId, long documentNumber,
            CancellationToken ct = default)
        {
            // The container lookup runs on both save flows (published and anonymous) — fail fast
            // rather than stall the save on retries.
            var response = await SearchMetadataAsync(accessToken, endpointUrl, libraryId, "name", documentNumber.ToString(), limit: 1, failFast: true, ct: ct);

            if (response.IsOk)
            {
                // The search hits are name/value pairs; the container is the first pair named
                // parent_id, matched case-insensitively.
                string? parent = response.Value?.FirstOrDefault(r => r.Item1.Equals("parent_id", StringComparison.OrdinalIgnoreCase))?.Item2;

                // iManage represents "no container" with the -1 sentinel (or the empty string).
                return string.IsNullOrEmpty(parent) || parent == "-1"
                    ? ImanageResponse.Empty<int>()
                    : ImanageResponse.Success(int.Parse(parent, CultureInfo.InvariantCulture));
            }

            // Message, error code and exception are carried across unchanged so the caller sees
            // the search's own failure.
            return ImanageResponse.Error<int>(response.Message, response.ErrorCode, response.Exception);
        }

        #endregion

        #region Document upload

        /// <summary>Uploads <paramref name="localFilePath"/> as a new document in the folder (multipart).</summary>
        public async Task<ImanageResponse<ImanageSimplifiedDocument>> PostDocumentAsync(
            string accessToken, string endpointUrl, string libraryId, string folderId, string jsonProfile, string localFilePath, CancellationToken ct = default)
        {
            // No retry on send: the POST creates a document — if it succeeded but the response is
            // lost, a replay mints a second, duplicate document.
            // The content goes up from the file on disk — no byte[] in managed memory at any point.
            // ReSharper disable once ArrangeObjectCreationWhenTypeNotEvident
            var (imanageResponse, wrapper) = await SendMultipartAsync(
                () => new(ApiRoot(endpointUrl) + $@"libraries/{libraryId}/folders/{folderId}/document"),
                new(nameof(PostDocumentAsync), build: env => ImanageMutationParts.Uri($"libraries/{libraryId}", env, $"folders/{folderId}/document")),
                accessToken,
                $"{{\"data\": {jsonProfile}}}",
                content => content.Add(new StreamContent(new FileStream(localFilePath, FileMode.Open, FileAccess.Read, FileShare.Read, bufferSize: 64 * 1024, useAsync: true)), "file", Path.GetFileName(localFilePath)),
                retryable: false,
                ct);

            // On success the wrapped legacy body is converted before extraction; the folder id is
            // passed through as the document's location.
            return imanageResponse.IsFailure
                ? ImanageResponse.Error<ImanageSimplifiedDocument>(imanageResponse.Message!, imanageResponse.ErrorCode, imanageResponse.Exception)
                : ImanageResponse.Complete(ExtractDocument(BackwardsCompatibleDocument.FromLegacyResponse(wrapper!.Wrapped!, BackwardsCompatibleDocument.Kind.Post), libraryId, folderId));
        }

        /// <summary>
        /// Uploads a new version of <paramref name="docId"/> from <paramref name="localFilePath"/>.
        /// </summary>
        public async Task<ImanageResponse<ImanageSimplifiedDocument>> PostVersionAsync(
            string accessToken, string endpointUrl, string libraryId, string docId, string jsonProfile, string localFilePath, CancellationToken ct = default)
        {
            // No write retry (see PostDocumentAsync): a version POST that succeeded but lost its
            // response would land a duplicate version under the same parent.
            // ReSharper disable once ArrangeObjectCreationWhenTypeNotEvident
            var (imanageResponse, wrapper) = await SendMultipartAsync(
                () => new(ApiRoot(endpointUrl) + $@"documents/{docId}/versions"),
                new(nameof(PostVersionAsync), build: env => ImanageMutationParts.Uri("documents", env, $"{docId}/versions")),
                accessToken,
                $"{{\"data\": {jsonProfile}}}",
                content => content.Add(new StreamContent(new FileStream(localFilePath, FileMode.Open, FileAccess.Read, FileShare.Read, bufferSize: 64 * 1024, useAsync: true)), "file", Path.GetFileName(localFilePath)),
                retryable: false,
                ct);

            // For a version the parent is the document id, so that is what is passed where the
            // upload passes the folder id.
            return imanageResponse.IsFailure
                ? ImanageResponse.Error<ImanageSimplifiedDocument>(imanageResponse.Message!, imanageResponse.ErrorCode, imanageResponse.Exception)
                : ImanageResponse.Complete(ExtractDocument(BackwardsCompatibleDocument.FromLegacyResponse(wrapper!.Wrapped!, BackwardsCompatibleDocument.Kind.Version), libraryId, docId));
        }

        #endregion

        #region Document relation

        /// <summary>
        /// Creates a directed related-document row via <c>POST /related_documents</c>. Not idempotent
        /// (a replay could add a duplicate), hence the no-retry transport.
        /// </summary>
        public async Task<bool> SetRelatedDocumentAsync(
            string accessToken,
            string endpointUrl,
            string currentDocumentId,
            string lib,
            string otherDocumentId,
            string comment = "",
            CancellationToken ct = default)
        {
            string url = $"{ApiRoot(endpointUrl)}related_documents";

            string json = JsonConvert.SerializeObject(new
            {
                data = new
                {
                    cur_id = currentDocumentId,
                    related_id = otherDocumentId,
                    library_id = lib,
                    comment
                }
            });

            return (await Http.SendApiNoRetryAsync(
                url,
                t => new(HttpMethod.Post, url)
                {
                    Content = new StringContent(json, Encoding.UTF8, "application/json"),
                    Headers = { Authorization = new AuthenticationHeaderValue("Bearer", t) }
                },
                accessToken,
                new(nameof(SetRelatedDocumentAsync), build: env => "related_documents"),
                ct,
                _ => true)).IsOk;
        }

        #endregion

        #region Document search

        /// <summary>
        /// Finds documents in a library by name via the metadata search.
        /// </summary>
        public async Task<ImanageResponse<SearchResult[]>> SearchDocumentsAsync(
            string accessToken, string endpointUrl, string library, string searchTerm, int limit = 25, CancellationToken ct = default)
        {
            var response = await SearchMetadataAsync(accessToken, endpointUrl, library, "name", searchTerm, limit, failFast: false, ct: ct);

            ImanageResponse<SearchResult[]> final = response.IsOk
                ? ImanageResponse.Success(response.Value?.Select(r => new SearchResult { Name = r.Item1, Id = r.Item2 }).ToArray())
                : ImanageResponse.Error<SearchResult[]>(response.Message, response.ErrorCode, response.Exception);

            final.InsufficientScope = response.InsufficientScope;

            return final;
        }

        #endregion

        #region Workspace search + read

        /// <summary>Searches workspaces of a library by metadata attributes.</summary>
        public async Task<ImanageResponse<WorkspaceInfo[]>> SearchWorkspacesAsync(
            string accessToken,
            string endpointUrl,
            string library,
            IReadOnlyDictionary<string, string> filters,
            int limit = 500,
            int offset = 0,
            CancellationToken ct = default)
        {
            // Filters are joined as key:value terms, each value escaped, then the paging terms are
            // appended; the whole query is escaped again as the q parameter. For example {name: "a
            // b"} with offset 0 and limit 500 gives "name:a%20b&field=all&offset=0&limit=500"
            // before the outer escape.
            string query =
                string.Join("&", filters.Select(kv => $"{kv.Key}:{Uri.EscapeDataString(kv.Value)}")) +
                $"&field=all&offset={offset}&limit={limit}";

            string url = $"{ApiRoot(endpointUrl)}search/workspaces?libraries={library}&q={Uri.EscapeDataString(query)}";

            // No retry on purpose — see SendApiNoRetryAsync.
            return await Http.SendApiNoRetryAsync(
                url,
                t => Get(url, t),
                accessToken,
                new(nameof(SearchWorkspacesAsync), build: env => $"search/workspaces?libraries={library}&limit={limit}&offset={offset}", limits: ImanageMutationParts.Limits),
                ct,
                json =>
                {
                    // A missing data object or results array parses as an empty result rather than
                    // an error.
                    JArray results = (JToken.Parse(json)["data"] as JObject)?["results"] as JArray ?? [];
                    return results.OfType<JObject>().Select(ImanageWorkspaceInfo.Parse).ToArray();
                });
        }

        /// <summary>
        /// Finds workspaces in a library whose <c>edited_date</c> is after <paramref name="since"/>,
        /// sorted ascending by <c>edited_date</c> so the caller can advance its watermark to the newest
        /// record actually seen. <see cref="WorkspaceChanges.ReachedApiCap"/> tells the caller the page was full.
        /// </summary>
        public async Task<ImanageResponse<WorkspaceChanges>> SearchWorkspacesEditedSinceAsync(
            string accessToken, string endpointUrl, string library, DateTimeOffset since, int limit = 500, CancellationToken ct = default)
        {
            // Microsecond precision in UTC, independent of the current culture.
            string sinceQuery = since.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss.ffffffZ", CultureInfo.InvariantCulture);

            // The sort must stay ascending by edited_date: the caller advances its watermark to
            // the last record seen, and a descending page would skip older edits past the cap.
            string query = $@"edited_date:after ""{sinceQuery}""&field=all&limit={limit}&sort_by=edited_date&sort_order=asc";

            string url =
                $"{ApiRoot(endpointUrl)}search/workspaces?libraries={library}&q={Uri.EscapeDataString(query)}";

            // No retry on purpose — see SendApiNoRetryAsync.
            return await Http.SendApiNoRetryAsync(
                url,
                t => Get(url, t),
                accessToken,
                new(nameof(SearchWorkspacesEditedSinceAsync), build: env => $"search/workspaces?libraries={library}&limit={limit}", limits: ImanageMutationParts.Limits),
                ct,
                json =>
                {
                    JArray results =
                        (JToken.Parse(json)["data"] as JObject)?["results"] as JArray ??
                        [];

                    return new WorkspaceChanges(
                        Workspaces: results.OfType<JObject>().Select(ImanageWorkspaceInfo.Parse).ToArray(),
                        Overflow: results.Count >= limit);
                });
        }

        /// <summary>Reads one workspace's metadata.</summary>
        public async Task<ImanageResponse<WorkspaceInfo>> GetWorkspaceAsync(
            string accessToken, string endpointUrl, string library, string workspaceId, CancellationToken ct = default)
        {
            string url = $"{ApiRoot(endpointUrl)}libraries/{library}/workspaces/{workspaceId}";

            // No retry on purpose — see SendApiNoRetryAsync.
            return await Http.SendApiNoRetryAsync(
                url,
                t => Get(url, t),
                accessToken,
                new(nameof(GetWorkspaceAsync), build: env => $"libraries/{library}/workspaces/{workspaceId}"),
                ct,
                json => ParseWorkspace(json)!);
        }

        /// <summary>
        /// Returns null for non-JSON, a missing data object, or data that doesn't yield exactly one
        /// workspace.
        /// </summary>
        internal static WorkspaceInfo? ParseWorkspace(string body)
        {
            try
            {
                if (JToken.Parse(body) is JObject root &&
                    root["data"] is JObject data &&
                    ParseWorkspaces(new JObject { ["data"] = new JArray(data) }.ToString()) is [var single])
                {
                    return single;
                }

                return null;
            }
            catch (JsonReaderException)
            {
                return null;
            }
        }

        #endregion

        #region Captions

        /// <summary>Reads a library's attribute/class captions (id → caption).</summary>
        public async Task<ImanageResponse<IReadOnlyDictionary<string, string>>> GetCaptionsAsync(
            string accessToken, string endpointUrl, string library, int locale, CancellationToken ct = default)
        {
            string url = $"{ApiRoot(endpointUrl)}display/{library}/locales/{locale}";

            // No retry on purpose — see SendApiNoRetryAsync.
            return await Http.SendApiNoRetryAsync(
                url,
                t => Get(url, t),
                accessToken,
                new(nameof(GetCaptionsAsync), build: env => $"display/{library}/locales/{locale}"),
                ct,
                json =>
                {
                    // A body without a data object gives an empty map.
                    JObject captions = JToken.Parse(json)["data"] as JObject ?? [];

                    Dictionary<string, string> map = [];

                    foreach (JProperty entry in captions.Properties())
                    {
                        // A caption may be plain text or an object; object entries prefer label,
                        // then caption, then the empty string.
                        string value = entry.Value.Type == JTokenType.String
                            ? entry.Value.ToString()
                            : entry.Value["label"]?.ToString() ?? entry.Value["caption"]?.ToString() ??
                              "";

                        // A later duplicate id overwrites an earlier one.
                        map[entry.Name] = value;
                    }

                    return (IReadOnlyDictionary<string, string>)map;
                });
        }

        #endregion

        #region Workspace hierarchy

        #region Read

        /// <summary>Gets a workspace's subfolders and documents.</summary>
        public async Task<ImanageResponse<WorkspaceChildInfo[]>> GetWorkspaceChildrenAsync(
            string accessToken, string endpointUrl, string library, string workspaceId, CancellationToken ct = default)
        {
            // The children listing is capped at 500 items per call.
            string url = $"{ApiRoot(endpointUrl)}libraries/{library}/workspaces/{workspaceId}/children?item_limit=500&fields={ImanageWorkspaceChildInfo.SubFolderFields}";

            // No retry on purpose — see SendApiNoRetryAsync.
            return await Http.SendApiNoRetryAsync(
                url,
                t => Get(url, t),
                accessToken,
                new(nameof(GetWorkspaceChildrenAsync), build: env => $"libraries/{library}/workspaces/{workspaceId}/children"),
                ct,
                ParseWorkspaceChildren);
        }
        #endregion

        #region Create

        /// <summary>
        /// Creates a subfolder via <c>POST .../workspaces/{id}/folders</c>. Not idempotent (a retried
        /// create could add a duplicate sibling), hence the no-retry transport.
        /// </summary>
        public async Task<ImanageResponse<WorkspaceChildInfo>> CreateWorkspaceFolderAsync(
            string accessToken, string endpointUrl, string library, string workspaceId, string name, CancellationToken ct = default)
        {
            string url = $"{ApiRoot(endpointUrl)}libraries/{library}/workspaces/{workspaceId}/folders";

            string json = new JObject
            {
                ["data"] = new JObject
                {
                    ["name"] = name,
                    ["wstype"] = "folder"
                }
            }.ToString(Formatting.None);

            // No write retry (see SendApiNoRetryAsync): a create that succeeded but lost its response
            // would add a duplicate sibling on replay.
            // ReSharper disable once ArrangeObjectCreationWhenTypeNotEvident
            (ImanageResponse? imanageResponse, HttpResponseMessage? responseMessage) = await SendAsync(
                () => new(HttpMethod.Post, url)
                {
                    Content = new StringContent(json, Encoding.UTF8, "application/json"),
                    Headers = { Authorization = new AuthenticationHeaderValue("Bearer", accessToken) }
                },
                new(nameof(CreateWorkspaceFolderAsync), "POST", build: env => $"libraries/{library}/workspaces/{workspaceId}/folders"),
                ct, 
                true,
                false);

            ImanageResponse<WorkspaceChildInfo> response = imanageResponse.IsFailure
                ? ImanageResponse.Error<WorkspaceChildInfo>(imanageResponse.Message!, imanageResponse.ErrorCode, imanageResponse.Exception)
                : await ImanageResponse.FromResponseMessageAsync(responseMessage!, m => Task.FromResult(ParseCreatedFolder(m)!));

            // The scope flag is copied from the send result even when the body is parsed
            // successfully.
            response.InsufficientScope = imanageResponse.InsufficientScope;

            return response;
        }

        /// <summary>
        /// Returns null when the body is not JSON or carries no non-empty id; a missing name
        /// becomes empty and a missing wstype defaults to folder.
        /// </summary>
        internal static WorkspaceChildInfo? ParseCreatedFolder(string body)
        {
            try
            {
                JObject? data = JObject.Parse(body)["data"] as JObject;

                string? id = data is not null
                    ? ProfileString(data, "id")
                    : null;

                return id is { Length: > 0 }
                    ? new()
                    {
                        Id = id,
                        Name = ProfileString(data!, "name") ?? "",
                        WsType = ProfileString(data!, "wstype") ?? "folder",
                        FolderType = ProfileString(data!, "folder_type")
                    }
                    : null;
            }
            catch (JsonReaderException)
            {
                return null;
            }
        }

        #endregion

        #endregion

        #region Document classes

        /// <summary>
        /// Lists a library's top document classes (<c>GET …/classes</c>) — where a save's class pick
        /// starts, before descending into subclasses.
        /// </summary>
        public Task<ImanageResponse<DocumentClassInfo[]>> GetClassesAsync(
            string accessToken, string endpointUrl, string library, CancellationToken ct = default) =>
            GetClassesCoreAsync(
                accessToken,
                endpointUrl,
                $"libraries/{library}/classes?limit=1000",
                "GetClasses",
                "Could not read the library's document classes", ct);

        /// <summary>
        /// Lists a class's own direct subclasses — the other half of the save's
        /// one-branch-at-a-time class cascade.
        /// </summary>
        public Task<ImanageResponse<DocumentClassInfo[]>> GetSubclassesAsync(
            string accessToken, string endpointUrl, string library, string classId, CancellationToken ct = default) =>
            GetClassesCoreAsync(
                accessToken,
                endpointUrl,
                $"libraries/{library}/classes/{Uri.EscapeDataString(classId)}/subclasses?limit=1000",
                "GetSubclasses",
                "Could not read the class's subclasses", ct);

        /// <summary>
        /// Shared by classes and subclasses; a body that isn't a readable data array is raised as a
        /// NonJson failure named after the call, never returned as an empty list.
        /// </summary>
        private async Task<ImanageResponse<DocumentClassInfo[]>> GetClassesCoreAsync(
            string accessToken, string endpointUrl, string path, string call, string refusal, CancellationToken ct)
        {
            string url = ApiRoot(endpointUrl) + path;

            // No retry on purpose — see SendApiNoRetryAsync.
            return await Http.SendApiNoRetryAsync(
                url,
                t => Get(url, t),
                accessToken,
                new(
                    call,
                    build: env => path,
                    limits: ImanageMutationParts.Limits),
                ct,
                json => ParseClasses(json) ??
                        throw new ImanageMutationException(
                            callName: call,
                            kind: ImanageFailureKind.NonJson,
                            message: $"{refusal} [{call}]"));
        }

        internal static DocumentClassInfo[]? ParseClasses(string body)
        {
            JArray? data = DataArray(body);

            // Class groups are dropped so only selectable classes reach the pick list.
            return data?.OfType<JObject>().Where(c => !string.Equals((string?)c["wstype"], "class_group", StringComparison.OrdinalIgnoreCase)).Select(ImanageClassInfo.Parse!).ToArray();
        }

        #endregion

        #region Folder documents

        /// <summary>Gets a folder's subfolders and documents.</summary>
        public async Task<ImanageResponse<WorkspaceChildInfo[]>> GetFolderChildrenAsync(
            string accessToken, string endpointUrl, string library, string folderId, CancellationToken ct = default)
        {
            string url =
                $"{ApiRoot(endpointUrl)}libraries/{library}/folders/{folderId}/children?item_limit=500" +
                $"&fields={ImanageWorkspaceChildInfo.SubFolderFields}";

            // No retry on purpose — see SendApiNoRetryAsync.
            return await Http.SendApiNoRetryAsync(
                url,
                t => Get(url, t),
                accessToken,
                new(nameof(GetFolderChildrenAsync), build: env => $"libraries/{library}/folders/{folderId}/children"),
                ct,
                ParseWorkspaceChildren);
        }

        /// <summary>
        /// A folder's own documents (file-backed only) — the silent save's replace target, since a
        /// filtered metadata search can't list a folder, only find one.
        /// </summary>
        public async Task<ImanageResponse<WorkspaceChildInfo[]>> GetFolderDocumentsAsync(
            string accessToken, string endpointUrl, string library, string folderId, CancellationToken ct = default)
        {
            string url =
                $"{ApiRoot(endpointUrl)}libraries/{library}/folders/{folderId}/children?item_limit=500" +
                $"&fields={ImanageWorkspaceChildInfo.DocumentFields}";

            // No retry on purpose — see SendApiNoRetryAsync.
            return await Http.SendApiNoRetryAsync(
                url,
                t => Get(url, t),
                accessToken,
                new(nameof(GetFolderChildrenAsync), build: env => $"libraries/{library}/folders/{folderId}/children"),
                ct,
                ParseFolderDocuments);
        }

        internal static WorkspaceChildInfo[]? ParseFolderDocuments(string body)
        {
            JArray? data = DataArray(body);

            // Only entries whose wstype is a document are kept; subfolders in the same listing are
            // dropped.
            return data?.OfType<JObject>().Select(ImanageWorkspaceChildInfo.Parse!).Where(child => child is not null && DocumentLibraryEntries.IsDocument(child.WsType)).ToArray();
        }

        #endregion

        #region Recent workspaces

        /// <summary>
        /// Lists a library's workspaces in last-activity order via the search endpoint —
        /// the document picker's entry point.
        /// </summary>
        public async Task<ImanageResponse<WorkspaceInfo[]>> GetRecentWorkspacesAsync(string accessToken, string endpointUrl, string library, int limit, CancellationToken ct = default) =>
            await SearchWorkspacesCoreAsync(accessToken, endpointUrl, library, $"last_activity_date:after \"\"&field=all&limit={limit}", nameof(GetRecentWorkspacesAsync), build: env => $"search/workspaces?libraries={library}&q=none&limit={limit}", ct, ParseWorkspaces);

        /// <summary>
        /// The signed-in user's matter ids — the matter-report prompt's pick list.
        /// </summary>
        public async Task<ImanageResponse<string[]>> GetMyMattersAsync(string accessToken, string endpointUrl, string library, string userId, CancellationToken ct = default)
        {
            string url = $"{ApiRoot(endpointUrl)}search/matters?libraries={library}&q=pilot_open_matters:{userId}&field=all";

            // No retry on purpose — see SendApiNoRetryAsync.
            return await Http.SendApiNoRetryAsync(
                url,
                t => Get(url, t),
                accessToken,
                new(nameof(GetMyMattersAsync), build: env => $"search/matters?libraries={library}&limit={env["limit"]}", limits: ImanageMutationParts.Limits),
                ct,
                json => ParseMyMatters(json)!);
        }

        internal static string[]? ParseMyMatters(string body)
        {
            JArray? data = DataArray(body);

            // Only matter workspaces with an id are returned; other workspace types and id-less
            // entries are dropped.
            return data?.OfType<JObject>().Where(w => string.Equals(w.Value<string>("wstype"), "matter", StringComparison.OrdinalIgnoreCase)).Select(w => w.Value<string>("id")).OfType<string>().ToArray();
        }

        internal static WorkspaceInfo[]? ParseWorkspaces(string body)
        {
            JArray? data = DataArray(body);

            // Only matter and folder workspaces survive; other wstypes are filtered out.
            return data?.OfType<JObject>().Select(ImanageWorkspaceInfo.Parse!).Where(w => w.WsType is "matter" or "folder").ToArray();
        }

        internal static WorkspaceChildInfo[]? ParseWorkspaceChildren(string body)
        {
            JArray? data = DataArray(body);

            // Entries that fail to parse or are not browsable are dropped.
            return data?.OfType<JObject>().Select(ImanageWorkspaceChildInfo.Parse!).Where(child => child is not null && DocumentLibraryEntries.IsBrowsable(child.WsType)).ToArray();
        }

        /// <summary>The <c>error.code</c> of an error body — the specific scope/credential detail the wire exposes.</summary>
        internal static string? ErrorCodeOf(string body)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(body) || JToken.Parse(body) is not JObject root)
                    return null;

                // The code is looked for under error.code first, then a top-level code, then
                // error_code.
                JToken? code = (root["error"] as JObject)?["code"] ?? root["code"] ?? root["error_code"];

                string? value = code is JValue v && v.Value != null
                    ? Convert.ToString(v.Value, CultureInfo.InvariantCulture)
                    : null;

                // A backend code is a short identifier, never prose (a stack
                // trace could ride the body): sanitise before it becomes an error code.
                return value?.Length is > 0 and <= 64 && value.All(char.IsLetterOrDigit)
                    ? value
                    : null;
            }
            catch (JsonReaderException)
            {
                return null;
            }
        }

        /// <summary>The <c>data</c> array of a search/children body in either the array or <c>results</c> shape.</summary>
        private static JArray? DataArray(string body)
        {
            try
            {
                JToken? data = (JToken.Parse(body) as JObject)?["data"];

                // Accepts both shapes: data as the array itself, or data.results. Any other shape
                // returns null.
                return data is JArray array
                    ? array
                    : (data as JObject)?["results"] as JArray;
            }
            catch (JsonReaderException)
            {
                return null; // a non-JSON proxy body is a failure, never a valid empty result
            }
        }

        /// <summary>A profile timestamp (a date value or ISO-8601 text) as an instant; UTC is assumed when no offset is given.</summary>
        private static DateTimeOffset? DocDate(JObject profile, string key)
        {
            // A missing key or a JSON null gives null.
            if (profile[key] is not JValue { Value: { } raw } value)
                return null;

            return raw switch
            {
                DateTime dt => new(dt.Kind == DateTimeKind.Local ? dt.ToUniversalTime() : DateTime.SpecifyKind(dt, DateTimeKind.Utc)),
                DateTimeOffset dto => dto,
                string text when DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out DateTimeOffset parsed) => parsed,
                _ => null
            };
        }

        /// <summary>
        /// Non-string values are rendered with the invariant culture, so numbers don't pick up the
        /// current culture's separators.
        /// </summary>
        private static string? ProfileString(JObject profile, string key) =>
            profile[key] is JValue { Value: { } value }
                ? Convert.ToString(value, CultureInfo.InvariantCulture)
                : null;

        #endregion
    }
}
