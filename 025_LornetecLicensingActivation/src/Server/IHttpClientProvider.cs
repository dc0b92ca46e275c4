/*
 * Supplies an HttpClient on request; creation and sharing are left to implementations.
 */
using System.Net.Http;

namespace Lornetec.Licensing.Activation.Server;

public interface IHttpClientProvider
{
    HttpClient GetHttpClient();
}
