/*
 * Supplies a new HttpClient per call, which ActivationApiClient disposes after use.
 */
using System.Net.Http;

namespace Lornetec.Licensing.v2
{
    public class HttpClientProvider : IHttpClientProvider
    {
        public HttpClient GetHttpClient()
        {
            return new HttpClient();
        }
    }
}
