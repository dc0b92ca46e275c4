using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Dms.Imanage.Models;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lornetec.Dms.Imanage.Rest
{
	/// <summary>HTTP client for the iManage Work REST API (cloud `work/api/v2`, or on-prem `work/api/v1`).</summary>
	public sealed partial class ImanageRestClient
	{
		/// <summary>Runs the parser over the body; when it yields no list, logs the body's top-level keys and fails.</summary>
		private static ImanageResponse<T[]> ParseCollection<T>(
			string operation, HttpResponseMessage response, string body, Func<string, T[]?> parse)
		{
			// A null from the parser means the body held no data list. An empty array still counts
			// as success.
			T[]? items = parse(body);
			if (items is not null)
				return ImanageResponse.Success(items);

			// The top-level keys are logged so a reply whose shape differs can be told apart from
			// a JSON error body.
			Log.Warn($"{operation}: HTTP {(int)response.StatusCode} with no data list; top-level keys [{string.Join(", ", TopLevelKeysOf(body))}].");
			return new ImanageFailure<T[]>
			{
				ErrorMessage = "iManage answered in a form Lornetec does not read",
				HttpStatus = (int)response.StatusCode
			};
		}

		private static string[] TopLevelKeysOf(string body)
		{
			try
			{
				// Reached only after the parser returned null, so the body may be an error object,
				// a bare array or not JSON at all; each case gives a distinct marker instead of
				// throwing.
				JToken root = JToken.Parse(body);
				return root is JObject obj
					? obj.Properties().Select(property => property.Name).ToArray()
					: new[] { "(not an object)" };
			}
			catch (JsonReaderException)
			{
				return new[] { "(not JSON)" };
			}
		}

		/// <summary>
		/// Builds the failure through FailureFrom, then copies it with Operation set, so the
		/// returned value names the call that failed.
		/// </summary>
		private static ImanageFailure<T> Fail<T>(string operation, string description, HttpResponseMessage response, string body)
		{
			ImanageFailure<T> failure =
				FailureFrom<T>($"{description} (HTTP {(int)response.StatusCode})", response, body);

			// Logged here rather than by the caller so every caller records the same code.
			Log.Warn($"{operation} failed: HTTP {(int)response.StatusCode}, iManage code {failure.ErrorCode ?? "none"} - {Snippet(body)}");

			return new ImanageFailure<T>
			{
				ErrorMessage = failure.ErrorMessage,
				HttpStatus = failure.HttpStatus,
				ErrorCode = failure.ErrorCode,
				Operation = operation
			};
		}

		/// <summary>
		/// Unlike Fail, this neither logs nor sets Operation; PostFileWithProfileAsync logs before
		/// calling it.
		/// </summary>
		private static ImanageFailure<T> FailureFrom<T>(string description, HttpResponseMessage response, string body) =>
			new ImanageFailure<T>
			{
				ErrorMessage = description,
				HttpStatus = (int)response.StatusCode,
				ErrorCode = ErrorCodeOf(body)
			};

		/// <summary>
		/// Async version of GetLibraries
		/// </summary>
		/// <param name="accessToken">OAuth access token</param>
		/// <param name="endpointUrl">Base API URL</param>
		/// <param name="ct">Cancellation token</param>
		/// <returns>ImanageResponse containing list of libraries</returns>
		public async Task<ImanageResponse<LibraryInfo[]>> GetLibrariesAsync(string accessToken, string endpointUrl, CancellationToken ct = default)
		{
			// Only id and status are requested; those are the fields that library selection reads.
			string requestUrl = $"{endpointUrl}/libraries?fields=id,status";
			using HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Get, requestUrl);
			req.Headers.Add("X-Auth-Token", accessToken);
			req.Headers.Add("Accept", "application/json");
			using HttpResponseMessage response = await DownloadService.GetHttpClient().SendAsync(req, ct).ConfigureAwait(false);
			string body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);

			return ParseCollection("GetLibraries", response, body, DeserialiseIImanageLibraries);
		}

		/// <summary>
		/// Async version of GetUserInfo
		/// </summary>
		/// <param name="accessToken">OAuth access token</param>
		/// <param name="endpointUrl">Base API URL</param>
		/// <param name="ct">Cancellation token</param>
		/// <returns>Tuple containing (userId, userName)</returns>
		public async Task<(string userId, string userName)> GetUserInfoAsync(string accessToken, string endpointUrl, CancellationToken ct = default)
		{
			// Request only user.id,user.username directly
			string requestUrl = $"{endpointUrl}/users/me?fields=user.id,user.username";
			using HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Get, requestUrl);
			req.Headers.Add("X-Auth-Token", accessToken);
			req.Headers.Add("Accept", "application/json");
			using HttpResponseMessage response = await DownloadService.GetHttpClient().SendAsync(req, ct).ConfigureAwait(false);
			string body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);

			// A failure here is logged, and a pair of empty strings is returned instead of an
			// exception.
			if (response.StatusCode != HttpStatusCode.OK)
			{
				Log.Warn($"GetUserInfo failed: HTTP {(int)response.StatusCode}, iManage code {ErrorCodeOf(body) ?? "none"} - {Snippet(body)}");
				return (string.Empty, string.Empty);
			}

			return ExtractUserInfo(body);
		}

		/// <summary>
		/// Async version of GetPreferredLibrary
		/// </summary>
		/// <param name="accessToken">OAuth access token</param>
		/// <param name="endpointUrl">Base API URL</param>
		/// <param name="ct">Cancellation token</param>
		/// <returns>Library ID if found and operational, empty string otherwise</returns>
		public async Task<string> GetPreferredLibraryAsync(string accessToken, string endpointUrl, CancellationToken ct = default)
		{
			// First, try to get the user's preferred library
			string preferredLibraryUrl = $"{endpointUrl}/users/me?fields=preferred_library";
			// This block is scoped so its request and response are disposed before the second
			// request goes out.
			using (HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Get, preferredLibraryUrl))
			{
				req.Headers.Add("X-Auth-Token", accessToken);
				using HttpResponseMessage response = await DownloadService.GetHttpClient().SendAsync(req, ct).ConfigureAwait(false);
				string body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);

				if (response.StatusCode == HttpStatusCode.OK)
				{
					// A 200 reply with no preferred_library, or an empty one, falls through to the
					// full library list, the same as a non-200 reply.
					string? libraryId = ExtractProperty(body, "preferred_library");

					if (!string.IsNullOrEmpty(libraryId))
					{
						Log.Info($"Found preferred library from user profile: {libraryId}");

						// Check if this library is operational
						string? operationalLibrary = await GetOperationalLibraryIfExistsAsync(libraryId, accessToken, endpointUrl, ct).ConfigureAwait(false);

						// The preferred library is returned only if it is operational; otherwise
						// the search goes on to the library list.
						if (!string.IsNullOrEmpty(operationalLibrary))
						{
							return operationalLibrary;
						}
					}
				}
				else
				{
					Log.Warn($"GetUserPreferredLibrary failed: HTTP {(int)response.StatusCode}, iManage code {ErrorCodeOf(body) ?? "none"} - {Snippet(body)}");
				}
			}

			// If no preferred library found or it's not operational, get all libraries and find an operational one
			Log.Info("Looking for operational libraries from available libraries");

			string librariesUrl = $"{endpointUrl}/libraries?fields=id,status";
			using (HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Get, librariesUrl))
			{
				req.Headers.Add("X-Auth-Token", accessToken);
				req.Headers.Add("Accept", "application/json");
				using HttpResponseMessage response = await DownloadService.GetHttpClient().SendAsync(req, ct).ConfigureAwait(false);
				string body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);

				ImanageResponse<LibraryInfo[]> librariesResponse = ParseCollection("list libraries", response, body, DeserialiseIImanageLibraries);

				// A parse failure has already been logged by ParseCollection; it ends the search
				// with an empty string, the same result as finding no operational library.
				if (librariesResponse.Value is null)
				{
					return string.Empty;
				}

				LibraryInfo[] libraries = librariesResponse.Value;

				// A trailing slash is trimmed first so both ".../api/v2" and ".../api/v2/" count
				// as cloud. The flag changes which status values IsOperational accepts.
				bool cloudApi = endpointUrl.TrimEnd('/').EndsWith("/api/v2", StringComparison.OrdinalIgnoreCase);
				foreach (LibraryInfo lib in libraries)
				{
					// Log every returned library, not just the operational ones, so an empty match is diagnosable.
					Log.Debug($"Library returned: id={lib.Id}, status={lib.Status}.");
				}

				// The original order is kept, so the first operational library as the service
				// listed it is the one picked.
				var operationalLibraries = libraries.Where(lib => IsOperational(lib.Status, cloudApi)).ToArray();

				if (operationalLibraries.Length > 0)
				{
					string selectedLibrary = operationalLibraries[0].Id;
					Log.Info($"Selected first operational library: {selectedLibrary}");
					return selectedLibrary;
				}

				Log.Warn($"No operational library among {libraries.Length}: {string.Join(", ", libraries.Select(l => l.Id + "(status=" + l.Status + ")"))}");
			}

			return string.Empty; // No operational library found
		}

		/// <summary>
		/// Async version of GetDialogToken
		/// </summary>
		/// <param name="accessToken">OAuth access token</param>
		/// <param name="endpointUrl">Base API URL</param>
		/// <param name="ct">Cancellation token</param>
		/// <returns>Dialog token or empty string</returns>
		public async Task<string> GetDialogTokenAsync(string accessToken, string endpointUrl, CancellationToken ct = default)
		{
			string info = ImanageLoginInformation.PROTOCOL_VERSION;
			string devServiceKey = ImanageLoginInformation.DEV_SERVICE_ID;
			string urlhost = "Lornetec";
			// The slash is added only when it is missing, so the URL never holds "//" before
			// auth/dialogtoken.
			string slash = endpointUrl.EndsWith("/") ? string.Empty : "/";
			// The query values are inserted without URL-encoding, so they must not contain '&',
			// '=' or spaces.
			string dialogtokenUrl = $"{endpointUrl}{slash}auth/dialogtoken?info={info}&urlhost={urlhost}&appid={devServiceKey}";

			using HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Get, dialogtokenUrl);
			req.Headers.Add("X-Auth-Token", accessToken);
			req.Headers.Add("Accept", "application/json");
			using HttpResponseMessage response = await DownloadService.GetHttpClient().SendAsync(req, ct).ConfigureAwait(false);
			string body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);

			// Only 200 counts as success. Any other status gives an empty string rather than a
			// failure object, so callers must treat an empty string as a failure.
			if (response.StatusCode != HttpStatusCode.OK)
			{
				Log.Warn($"GetDialogToken failed: HTTP {(int)response.StatusCode}, iManage code {ErrorCodeOf(body) ?? "none"} - {Snippet(body)}");
				return string.Empty;
			}

			return ExtractDialogToken(body);
		}

		/// <summary>
		/// Uploads a file together with its JSON profile, as a multipart body, to the versions subresource of the given URL.
		/// </summary>
		/// <param name="accessToken">OAuth access token</param>
		/// <param name="url">Endpoint without the per-resource path segment - the versions segment is appended.</param>
		/// <param name="endpointUrl">Base API URL; the v2 endpoint needs no library id in the query.</param>
		/// <param name="libraryId">Library the document sits in; on-prem v1 needs it on every version subresource.</param>
		/// <param name="jsonProfile">The JSON profile sent with the file.</param>
		/// <param name="localFilePath">File whose bytes are uploaded.</param>
		/// <param name="ct">Cancellation token</param>
		/// <param name="http">HTTP client; the download service's client is used when omitted.</param>
		/// <returns>The document holding the id iManage reported, or failure with details on exact error.</returns>
		internal static async Task<ImanageResponse<ImanageSimplifiedDocument>> PostFileWithProfileAsync(string accessToken, string url, string endpointUrl, string libraryId, string jsonProfile, string localFilePath, CancellationToken ct, HttpClient? http = null)
		{
			string versionPath = $"{url}/versions";
			// On v2 the library is part of the URL path already. Any other endpoint gets
			// library_id in the query, so url must not already carry a query string or the result
			// has two "?".
			string versionUrl = endpointUrl.TrimEnd('/').EndsWith("/api/v2", StringComparison.OrdinalIgnoreCase) ? versionPath : versionPath + $"?library_id={libraryId}";

			Log.Info($"Upload: put_version -> {versionUrl}");

			http ??= DownloadService.GetHttpClient();
			using FileStream fileStream = File.OpenRead(localFilePath);
			// The stream content is not in its own using. Disposing multipartContent disposes the parts it
			// holds, and fileStream is disposed separately when the method exits.
			StreamContent content = new StreamContent(fileStream);

			// A multipart body with the JSON profile first and the octet-stream part last.
			using MultipartContent multipartContent = new MultipartContent("mixed", "--fooboundary");
			// The content type is replaced after construction, so the body goes out as
			// multipart/form-data rather than multipart/mixed. The boundary here must match the
			// one given to the constructor, or the parts cannot be split.
			multipartContent.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data; boundary=--fooboundary");
			// Order matters: the JSON profile is added before the file, so it is the first part
			// and the octet-stream part is last.
			multipartContent.Add(new StringContent(jsonProfile, Encoding.UTF8, "application/json"));
			multipartContent.Add(content);
			content.Headers.TryAddWithoutValidation("Content-Type", "application/octet-stream");

			using (HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Put, new Uri(versionUrl)))
			{
				req.Headers.Add("X-Auth-Token", accessToken);
				// With 100-continue the server can reject the request on its headers, such as a
				// bad token or URL, before the file bytes are sent.
				req.Headers.Add("Expect", "100-continue");
				req.Headers.Add("Accept", "application/json");
				// Keep the body and surface the service's explanation in the returned failure.
				req.Content = multipartContent;

				using HttpResponseMessage response = await http.SendAsync(req, ct).ConfigureAwait(false);
				string uploadResult = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);

				// Any of 200, 201 or 202 counts as accepted; every other status is logged with the
				// service's code and a snippet, then returned as a failure.
				bool accepted = response.StatusCode == HttpStatusCode.OK ||
					response.StatusCode == HttpStatusCode.Created ||
					response.StatusCode == HttpStatusCode.Accepted;

				if (!accepted)
				{
					Log.Warn($"PutVersion failed: HTTP {(int)response.StatusCode}, iManage code {ErrorCodeOf(uploadResult) ?? "none"} - {Snippet(uploadResult)}");
					return FailureFrom<ImanageSimplifiedDocument>($"Failed to create version ({(int)response.StatusCode})", response, uploadResult);
				}

				string? newDocumentId = NewDocumentId(uploadResult, versionUrl, response);
				if (string.IsNullOrWhiteSpace(newDocumentId))
				{
					return FailureFrom<ImanageSimplifiedDocument>("Failed to confirm the new version", response, uploadResult);
				}

				return ImanageResponse.Success(new ImanageSimplifiedDocument(newDocumentId, null, libraryId));
			}
		}
		/// <summary>
		/// Retrieves the profile for a document from iManage.
		/// See https://allthingsimanage.com/work-rest-api-v2-documentation/#Get_Document_Profile
		/// </summary>
		/// <param name="accessToken">OAuth access token for the Imanage server.</param>
		/// <param name="endpointUrl">Endpoint URL for the Imanage Server</param>
		/// <param name="libId">The library this document is within.</param>
		/// <param name="docId">The ID of the source document in iManage.</param>
		/// <returns>The basics of a documents details on success.</returns>
		public ImanageResponse<IImanageDocumentInfo> GetDocumentProfile(string accessToken, string endpointUrl, string libId, string docId)
		{
			// The synchronous wrappers run the async call on the thread pool and block on it.
			// Task.Run keeps the continuations off the caller's synchronization context, which
			// avoids deadlock when called from a UI or request thread.
			return Task.Run(() => GetDocumentProfileAsync(accessToken, endpointUrl, libId, docId)).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Retrieves the current versions of the document given.
		/// See https://allthingsimanage.com/work-rest-api-v2-documentation/#Get_Document_Versions
		/// </summary>
		/// <param name="accessToken">OAuth access token for the Imanage server.</param>
		/// <param name="endpointUrl">Endpoint URL for the Imanage Server</param>
		/// <param name="document">The target document to retrieve the versions from</param>
		/// <returns>An array containing all the versions of the given document on success.</returns>
		public ImanageResponse<ImanageVersionInfo[]> GetVersions(string accessToken, string endpointUrl, ImanageFileDescriptor document)
		{
			return Task.Run(() => GetVersionsAsync(accessToken, endpointUrl, document)).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Downloads a document from iManage to the specified output path.
		/// See https://allthingsimanage.com/work-rest-api-v2-documentation/#Get_File_Binary
		/// </summary>
		/// <param name="accessToken">OAuth access token for the Imanage server.</param>
		/// <param name="endpointUrl">Endpoint URL for the Imanage Server</param>
		/// <param name="resourceId">The ID of the source document in iManage.</param>
		/// <param name="library">The library containing the document.</param>
		/// <param name="outputPath">The output path for the downloaded document</param>
		/// <returns>A response containing the result of the call to Imanage</returns>
		public ImanageResponse GetDocument(string accessToken, string endpointUrl, string resourceId, string library, string outputPath)
		{
			return Task.Run(() =>
				GetDocumentAsync(accessToken, endpointUrl, resourceId, library, outputPath)
			).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Gets the container (folder) ID for a document.
		/// See https://allthingsimanage.com/work-rest-api-v2-documentation/#Get_Parent_Relation_Children
		/// </summary>
		/// <param name="accessToken">OAuth access token for the Imanage server.</param>
		/// <param name="endpointUrl">Endpoint URL for the Imanage Server</param>
		/// <param name="libraryId">The library containing the document.</param>
		/// <param name="documentNumber">The number of the document.</param>
		/// <returns>The container ID of where the file is.</returns>
		public ImanageResponse<int> GetContainerId(string accessToken, string endpointUrl, string libraryId, long documentNumber)
		{
			return Task.Run(() => GetContainerIdAsync(accessToken, endpointUrl, libraryId, documentNumber)).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Posts a new document, made from a local file and a JSON profile, into a folder in iManage.
		/// </summary>
		/// <param name="accessToken">OAuth access token for the Imanage server.</param>
		/// <param name="endpointUrl">Endpoint URL for the Imanage Server</param>
		/// <param name="libraryId">The library to create the document in.</param>
		/// <param name="folderId">The folder the new document should be placed in.</param>
		/// <param name="jsonProfile">The JSON profile of the new document.</param>
		/// <param name="localFilePath">The local path to the file to save to iManage.</param>
		/// <returns>Created document from iManage, or failure with details on exact error</returns>
		public ImanageResponse<ImanageSimplifiedDocument> PostDocument(string accessToken, string endpointUrl, string libraryId, string folderId, string jsonProfile, string localFilePath)
		{
			return Task.Run(() =>
				PostDocumentAsync(accessToken, endpointUrl, libraryId, folderId, jsonProfile, localFilePath)
			).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Posts a new version of an existing document in imanage. This new document is related to the original.
		/// See https://allthingsimanage.com/work-rest-api-v2-documentation/#Create_New_Version_Multipart
		/// </summary>
		/// <param name="accessToken">OAuth access token for the Imanage server.</param>
		/// <param name="endpointUrl">Endpoint URL for the Imanage Server</param>
		/// <param name="libraryId">The library containing the document.</param>
		/// <param name="docId">The doc that this new version should be placed in.</param>
		/// <param name="jsonProfile">THe JSON profile to update the document with.</param>
		/// <param name="localFilePath">The local path to the file to save to iManage.</param>
		/// <returns>The new version's document on success, or failure with details on exact error</returns>
		public ImanageResponse<ImanageSimplifiedDocument> PostVersion(string accessToken, string endpointUrl, string libraryId, string docId, string jsonProfile, string localFilePath)
		{
			return Task.Run(() =>
				PostVersionAsync(accessToken, endpointUrl, libraryId, docId, jsonProfile, localFilePath)
			).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Sets another document as a related-document
		/// See https://allthingsimanage.com/work-rest-api-v2-documentation/#Add_Related_Document
		/// </summary>
		/// <param name="accessToken">OAuth access token for the Imanage server.</param>
		/// <param name="endpointUrl">Endpoint URL for the Imanage Server</param>
		/// <param name="currentDocumentId">The ID of the document to update.</param>
		/// <param name="lib">The library holding both the current and other documents.</param>
		/// <param name="otherDocumentId">The ID of the document to set as a related doc.</param>
		/// <param name="comment">Optional comment attached to the update.</param>
		/// <returns>If the request was successful or not.</returns>
		public bool SetRelatedDocument(string accessToken, string endpointUrl, string currentDocumentId, string lib, string otherDocumentId, string comment = "")
		{
			return Task.Run(() =>
				SetRelatedDocumentAsync(accessToken, endpointUrl, currentDocumentId, lib, otherDocumentId, comment)
			).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Searches for documents in iManage using simple search (latest_versions=true,exclude_testdocs=true).
		/// See https://allthingsimanage.com/work-rest-api-v2-documentation/#Search_Documents
		/// </summary>
		/// <param name="accessToken">OAuth access token for the Imanage server.</param>
		/// <param name="endpointUrl">Endpoint URL for the Imanage Server</param>
		/// <param name="library">The library to search in (e.g. "Default-Libraries").</param>
		/// <param name="searchTerm">The search query term.</param>
		/// <param name="limit">Maximum results per page (1-1000, default 25).</param>
		/// <returns>Array of search results with document metadata on success.</returns>
		public ImanageResponse<SearchResult[]> SearchDocuments(string accessToken, string endpointUrl, string library, string searchTerm, int limit = 25)
		{
			return Task.Run(() => SearchDocumentsAsync(accessToken, endpointUrl, library, searchTerm, limit)).GetAwaiter().GetResult();
		}

		public ImanageResponse<LibraryInfo[]> GetLibraries(string accessToken, string endpointUrl)
		{
			return Task.Run(() => GetLibrariesAsync(accessToken, endpointUrl)).GetAwaiter().GetResult();
		}

		public (string userId, string userName) GetUserInfo(string accessToken, string endpointUrl)
		{
			return Task.Run(() => GetUserInfoAsync(accessToken, endpointUrl)).GetAwaiter().GetResult();
		}

		public string GetDialogToken(string accessToken, string endpointUrl)
		{
			return Task.Run(() => GetDialogTokenAsync(accessToken, endpointUrl)).GetAwaiter().GetResult();
		}

		// The new id of an uploaded document: from the response body first, then the location header,
		// then the request URL.
		private static string? NewDocumentId(string body, string requestUrl, HttpResponseMessage response)
		{
			// The body is tried first. Any body that does not parse as JSON is logged and the
			// header and URL fallbacks still run, so one malformed reply does not fail an accepted
			// upload.
			if (!string.IsNullOrWhiteSpace(body))
			{
				try
				{
					// Per https://imanage.github.io/work-api-guide/api-reference.html Create
					// Document, the id on a 201 response is object.data.id.
					string? fromBody = JObject.Parse(body)["data"]?["id"]?.ToString();
					if (!string.IsNullOrWhiteSpace(fromBody))
					{
						return fromBody;
					}
				}
				catch (JsonReaderException)
				{
					Log.Warn("PostFileWithProfile: success response body was not valid JSON.");
				}
			}

			// Second source of the id: the last segment of the Location header, with its trailing
			// slash trimmed, so ".../documents/456/" yields "456".
			Uri? location = response.Headers.Location;
			string? fromLocation = location?.Segments.LastOrDefault()?.Trim('/');
			if (!string.IsNullOrWhiteSpace(fromLocation))
			{
				return fromLocation;
			}

			try
			{
				// https://{host}/work/api/{version}/libraries/{libId}/documents/{docId}/versions - the
				// document id is the segment between "documents" and "versions".
				string[] segments = new Uri(requestUrl).AbsolutePath
					.Split('/', StringSplitOptions.RemoveEmptyEntries);

				// Stops two short of the end so segments[index + 2] stays in range; a path like
				// /work/api/v1/libraries/L/documents/123/versions yields "123". Fewer than three
				// segments skip the loop and give null.
				for (int index = 0; index < segments.Length - 2; index++)
				{
					if (string.Equals(segments[index], "documents", StringComparison.OrdinalIgnoreCase) &&
						string.Equals(segments[index + 2], "versions", StringComparison.OrdinalIgnoreCase))
					{
						// Segments come from AbsolutePath, which stays percent-encoded, so the id
						// is unescaped before it is returned.
						return Uri.UnescapeDataString(segments[index + 1]);
					}
				}
			}
			catch (UriFormatException)
			{
				Log.Warn($"PostFileWithProfile: invalid request URL '{requestUrl}'.");
			}

			// Null means none of the three sources gave an id; the caller turns that into a
			// "Failed to confirm the new version" failure even though the HTTP status was
			// accepted.
			return null;
		}
	}
}
