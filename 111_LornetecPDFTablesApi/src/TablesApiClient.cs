/*
 * Sends a PDF file to the Tables API and turns the JSON reply into a TablesApiCallResult. When
 * caching is enabled, a stored reply for the same file path is parsed and returned with no network
 * call. Otherwise CallTablesApi posts the file as a multipart form, and Call parses the raw JSON
 * and then caches it. Failures inside the call or the parse are logged, tracked and turned into a
 * result with no tables.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Lornetec.Json;
using Lornetec.Monitoring;
using log4net;

namespace Lornetec.PDF.TablesApi
{
    public class TablesApiClient
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(TablesApiClient));
        
        private readonly TablesApiConfig _apiClientConfig;
        private readonly TablesApiCache  _cache;
        private readonly TrackContext    _trackContext;

        public TablesApiClient(TablesApiConfig apiClientConfig, TablesApiCache tablesApiCache,
            TrackContext trackContext)
        {
            _apiClientConfig = apiClientConfig;
            _cache           = tablesApiCache;
            _trackContext    = trackContext;
        }

        /// <summary>
        /// Call Tables API with a given file
        /// </summary>
        /// <exception cref="Exception">Caller is responsible for catching and inspecting the errors</exception>
        /// <returns>Table result or error text</returns>
        public async Task<TablesApiCallResult> Call(string filePath, string comparisonId,
            string accountId)
        {
            // This check sits outside the try block, so a missing URL throws to the caller instead
            // of producing an empty result.
            var url = _apiClientConfig.url ?? throw new InvalidOperationException("TablesApi url is not configured");

            if (_apiClientConfig.cacheEnabled)
            {
                // The cache read and its parse are also outside the try block, so their errors
                // reach the caller.
                var cachedResult = _cache.ReadCachedText(filePath);
                
                if (cachedResult != null)
                {
                    Log.Debug($"We will use cached tables result for {filePath}");
                    return FromJson(cachedResult);
                }
            }

            Log.Debug($"We will attempt to call tables API [{url}] with file [{filePath}]");

            try
            {
                var jsonResponse = await CallTablesApi(filePath, url, comparisonId, accountId).ConfigureAwait(true);
                var result = FromJson(jsonResponse);
                
                if (_apiClientConfig.cacheEnabled)
                {
                    // The raw JSON is written only after it has parsed, so a response that fails
                    // to parse is never cached.
                    _cache.WriteCachedText(filePath, jsonResponse);
                }

                return result;
            }
            catch (Exception e)
            {
                Log.Error("Tables API call has failed, the comparison will continue without tables data.", e);
                // The wrapper is built but never thrown, so its StackTrace falls back to the inner
                // exception's trace.
                var wrapperException = new TablesApiCallException($"Failed to call tables api: {e.Message}", e);
                Track.Instance.CaptureException(wrapperException, new TrackData(_trackContext.Properties));
                // Callers get an empty array rather than null, so they can iterate the result
                // without a null check.
                return new TablesApiCallResult {Tables = Array.Empty<TableMatch>()};
            }
        }

        private static TablesApiCallResult FromJson(string json) => json.FromJson<TablesApiCallResult>();

        private async Task<string> CallTablesApi(string filePath, string url, string comparisonId,
            string accountId)
        {
            using var client = new HttpClient();

            // timeoutMs is in milliseconds, so the default 30000 gives a 30 second limit; a value
            // of 0 is rejected by HttpClient and ends in the catch block in Call.
            client.Timeout = TimeSpan.FromMilliseconds(_apiClientConfig.timeoutMs);

            using var multipartContent = new MultipartFormDataContent();
            
            using var comparisonIdentifierContent = new StringContent(comparisonId);
            using var accountIdentifierContent    = new StringContent(accountId);
            // The StreamContent owns the FileStream and closes it when the content is disposed at
            // the end of the method.
            using var fileStreamContent = new StreamContent(new FileStream(filePath, FileMode.Open, FileAccess.Read));
            
            fileStreamContent.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data");
            // The server receives the form fields pdf, identifier and account_identifier; the file
            // part also carries the file's own name.
            multipartContent.Add(fileStreamContent, "pdf", Path.GetFileName(filePath));
            multipartContent.Add(comparisonIdentifierContent, "identifier");
            multipartContent.Add(accountIdentifierContent, "account_identifier");
            
            var response = await client.PostAsync(url, multipartContent).ConfigureAwait(true);
            
            // A non-success status throws here, and Call catches it and returns an empty result.
            response.EnsureSuccessStatusCode();
            
            var json = await response.Content.ReadAsStringAsync().ConfigureAwait(true);
            
            return json;
        }
    }
}
