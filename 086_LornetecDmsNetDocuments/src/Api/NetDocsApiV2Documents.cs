/*
 * Fetches a document's ancestor list from the NetDocuments v2 REST API and deserializes the JSON
 * into DocumentAncestorsResponse. The base URL is read from the session on every call. HTTP
 * failures, including non-success status codes, are logged and returned as null.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Lornetec.Dms.NetDocuments.Models;
using log4net.Util;
using Lornetec.Utilities.NetStandard.Files;


namespace Lornetec.Dms.NetDocuments.Api
{
    public class NetDocsApiV2Documents
    {
        private readonly INetDocsSession m_Session;
        private readonly HttpClient m_HttpClient;
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(NetDocsApiV2Documents));

        public NetDocsApiV2Documents(INetDocsSession session, HttpClient httpClient)
        {
            m_Session = session;
            m_HttpClient = httpClient;
        }

        private string ApiV2BaseUrl => NetDocsSessionHelper.ApplicationUrl(m_Session) + "/v2/";

        public async Task<DocumentAncestorsResponse> GetDocumentAncestorsAsync(string docId)
        {
            var url = $"{ApiV2BaseUrl}Document/{docId}/info?select=Ancestors";

            // A factory is passed rather than one message because an HttpRequestMessage can be
            // sent only once, and the helper may send again after an unauthorized reply.
            HttpRequestMessage CreateRequest() => new HttpRequestMessage(HttpMethod.Get, url)
            {
                Headers = { Accept = { new MediaTypeWithQualityHeaderValue("application/json") } }
            };

            try
            {
                using (var response = await NetDocsApiHelper.ExecuteWithRetryOnUnauthorizedAsync(m_HttpClient, m_Session, CreateRequest).ConfigureAwait(false))
                {
                    // Throws HttpRequestException for a non-success status, which the catch below
                    // turns into a null result.
                    response.EnsureSuccessStatusCode();

                    var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // The full response body is logged at Info level.
                    LOG.Info(content);
                    if (content == null)
                    {
                        LOG.Warn("empty content from nd API");
                        return null;
                    }

                    return JsonConvert.DeserializeObject<DocumentAncestorsResponse>(content);
                }
            }
            catch (HttpRequestException e)
            {
                LOG.Error(e);
            }

            return null;
        }
    }
}
