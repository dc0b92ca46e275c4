/*
 * Adds iManage REST calls to the client for searching documents and workspaces, listing workspaces
 * edited since a given time, uploading a new version of a document and linking two documents as
 * related. Each method first gets the customer part of the URL from GetUserInfoAsync or
 * GetCurrentCustomerIdAsync, then builds the request URL and body. It sends the request through
 * the shared HTTP client and reads the response body as a string before checking the status code.
 * The search methods return ImanageResponse success or failure values, while SetRelatedDocument
 * reduces every outcome to a bool.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms.Imanage.Config;
using Lornetec.Dms.Imanage.Models;
using Lornetec.ExceptionHandling;
using Lornetec.Ioc;
using JetBrains.Annotations;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lornetec.Dms.Imanage.Rest
{
	[UsedImplicitly]
	public sealed partial class ImanageRestClient
	{
		// Request and result of HTTP POST <base-url>/libraries/{library-id}/documents/search
		public async Task<ImanageResponse<SearchResult[]>> SearchDocuments(
			string accessToken,
			string endpointUrl,
			string library,
			string searchTerm,
			int limit,
			CancellationToken ct = default)
		{
			// Only the customer id is used; when it is null or empty the URL falls back to the
			// library-only path instead of failing.
			var (cust, _) = await GetUserInfoAsync(accessToken, endpointUrl, ct).ConfigureAwait(false);
			var url = !string.IsNullOrEmpty(cust)
				? $"{ApiPath(endpointUrl)}customers/{cust}/libraries/{library}/documents/search"
				: $"{ApiPath(endpointUrl)}libraries/{library}/documents/search";

			// Wrap in wildcards so that partial string matches are returned e.g. 'test' -> '*test*'
			// Limit the number of results
			// Always order by newest first
			var body = JsonConvert.SerializeObject(new { q = new { profile = $"*{searchTerm}*" }, limit, sorting = new { direction = "desc" } });

			using HttpRequestMessage request = PostUsJson($"{url}", accessToken, new StringContent(body, Encoding.UTF8, "application/json"));
			using var response = await GetHttpClient().SendAsync(request, ct).ConfigureAwait(false);

			// The body is read before the status check so a failed call can log the server's error
			// text.
			var responseBody = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
			if (!response.IsSuccessStatusCode)
			{
				_logger.Warn($"SearchDocuments failed: HTTP {(int) response.StatusCode} - {responseBody}");
				return ImanageResponse.Failure<SearchResult[]>($"Search failed (HTTP {(int) response.StatusCode})");
			}

			// A missing data or results node gives an empty array, not a failure, so a body of
			// {"data":{}} returns Success with no items.
			var results = JObject.Parse(responseBody)["data"]?["results"]?.ToObject<SearchResult[]>() ?? Array.Empty<SearchResult>();
			return ImanageResponse.Success(results);
		}

		// Request and result of HTTP GET <base-url>/libraries/{library-id}/workspaces?
		public async Task<ImanageResponse<WorkspaceInfo[]>> SearchWorkspaces(
			string accessToken,
			string endpointUrl,
			string library,
			IReadOnlyDictionary<string, string> filters,
			int limit,
			int offset,
			CancellationToken ct = default)
		{
			// The returned string goes directly in front of libraries/ with no separator added, so
			// it serves as the whole URL prefix.
			var cust = await GetCurrentCustomerIdAsync(accessToken, endpointUrl, ct: ct).ConfigureAwait(false);
			// Filter keys are joined as they are and filter values are URL-escaped. limit and
			// offset always come last and are formatted invariantly.
			var query = string.Join("&", filters.Select(i => $"{i.Key}={Uri.EscapeDataString(i.Value ?? string.Empty)}")
				.Append(FormattableString.Invariant($"limit={limit}"))
				.Append(FormattableString.Invariant($"offset={offset}")));
			using HttpRequestMessage request = CreateBroadJsonRequest($"{cust}libraries/{library}/workspaces?{query}", accessToken);
			// With filters {name: "A B"}, limit 10 and offset 20, the query is
			// name=A%20B&limit=10&offset=20.
			using var httpResponse = await GetHttpClient().SendAsync(request, ct).ConfigureAwait(false);
			var responseBody = await httpResponse.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
			// A successful body is turned into workspaces by ParseWorkspaces through
			// WrapInResponse, which can itself still yield a failure.
			return httpResponse.IsSuccessStatusCode
				? WrapInResponse(nameof(SearchWorkspaces), httpResponse, responseBody, ParseWorkspaces)
				: WrapInErrorResponse<WorkspaceInfo[]>(nameof(SearchWorkspaces), "Workspace search failed", httpResponse, responseBody);
		}

		// Request and result of HTTP POST <base-url>/libraries/{library-id}/workspaces/search
		public async Task<ImanageResponse<WorkspaceChanges>> SearchWorkspacesEditedSince(
			string accessToken,
			string endpointUrl,
			string library,
			DateTimeOffset since,
			int limit,
			CancellationToken ct = default)
		{
			var cust = await GetCurrentCustomerIdAsync(accessToken, endpointUrl, ct: ct).ConfigureAwait(false);
			// The time is converted to UTC before formatting, so 14:00 at offset +02:00 is sent as
			// 12:00:00.000Z.
			var body = JsonConvert.SerializeObject(new
			{
				q = new { dateEditedAfter = since.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture) },
				limit,
				attributes = AllAttributes,
			});
			using HttpRequestMessage request = PostUsJson($"{cust}libraries/{library}/workspaces/search", accessToken, new StringContent(body, Encoding.UTF8, "application/json"));
			using var httpResponse = await GetHttpClient().SendAsync(request, ct).ConfigureAwait(false);
			var responseBody = await httpResponse.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
			if (!httpResponse.IsSuccessStatusCode)
				return WrapInErrorResponse<WorkspaceChanges>(nameof(SearchWorkspacesEditedSince), "Workspace search failed", httpResponse, responseBody);

			// Parsing can fail even after an HTTP success, so the wrapped result is checked before
			// it is used.
			var parsed = WrapInResponse(nameof(SearchWorkspacesEditedSince), httpResponse, responseBody, ParseWorkspaces);
			// Any result that is not a success is treated as an ImanageFailure, and casting
			// through object lets it be re-typed as a WorkspaceChanges failure.
			if (parsed is not ImanageSuccess<WorkspaceInfo[]> success)
				return ((ImanageFailure)(object)parsed).As<WorkspaceChanges>();

			// The body is parsed a second time; overflow is true only when the root is an object
			// whose overflow value is the boolean true, so a missing flag or the string "true"
			// gives false.
			var overflow = JToken.Parse(responseBody) is JObject root
			               && root["overflow"] is JValue { Value: true };
			return ImanageResponse.Success(new WorkspaceChanges(success.Result, overflow));
		}

		// Request and result of HTTP POST https://cloudimanage.com/api/v2/customers/{customer-ID}/libraries/{library-id}/documents/{document-id}/versions
		public async Task<ImanageResponse<ImanageSimplifiedDocument>> UploadDraftOriginalAsync(
			string accessToken,
			string endpointUrl,
			string libraryId,
			string docId,
			string jsonProfile,
			string localFilePath,
			CancellationToken ct)
		{
			// The customer prefix is placed before libraries/ in the same way as in the workspace
			// searches.
			var customere = await GetCurrentCustomerIdAsync(accessToken, endpointUrl, ct: ct).ConfigureAwait(false);
			var url = $"{customere}libraries/{libraryId}/documents/{docId}/versions";
			// The _httpClient field is passed directly instead of going through GetHttpClient.
			return await PostFileWithProfileAsync(accessToken, url, endpointUrl, libraryId, jsonProfile, localFilePath, ct, _httpClient).ConfigureAwait(false);
		}

		// Request and result of HTTP POST https://cloudimanage.com/api/v2/customers/{customer-ID}/libraries/{library-id}/documents/{document-id}/related-documents
		public async Task<bool> SetRelatedDocument(string accessToken, 
			string endpointUrl, 
			string lib, 
			string currentDocumentId, 
			string comment, 
			string otherDocumentId,
			CancellationToken ct)
		{
			// Every exception, including cancellation, is logged and turned into false, so callers
			// cannot tell a network error from a rejected request.
			try
			{
				var (cust, _) = await GetUserInfoAsync(accessToken, endpointUrl, ct).ConfigureAwait(false);
				// Unlike SearchDocuments, a missing customer id sends no request and reports
				// false.
				if (string.IsNullOrEmpty(cust))
					return false;
				var url = $"{ApiPath(endpointUrl)}customers/{cust}/libraries/{lib}/documents/{currentDocumentId}/related-documents";
				var body = JsonConvert.SerializeObject(new
				{
					version_comment = comment,
					related_document_id = otherDocumentId
				});

				using var request = PostUsJson(url, accessToken, new StringContent(body, Encoding.UTF8, "application/json"));
				using var response = await GetHttpClient().SendAsync(request, ct).ConfigureAwait(false);
				// The body is only used in the failure log; on success its content is ignored and
				// true is returned.
				var responseBody = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
				if (!response.IsSuccessStatusCode)
				{
					_logger.Warn($"SetRelatedDocument failed: HTTP {(int)response.StatusCode} - {responseBody}");
					return false;
				}

				return true;
			}
			catch (Exception e)
			{
				_logger.Error($"SetRelatedDocument failed: {e.Message}", e);
				return false;
			}
		}
	}
}
