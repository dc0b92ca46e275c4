/*
 * Declares a factory for the HttpClient used by activation calls.
 */
using System.Net.Http;

namespace Lornetec.Licensing.v2
{
    public interface IHttpClientProvider
    {
        HttpClient GetHttpClient();
    }
}
