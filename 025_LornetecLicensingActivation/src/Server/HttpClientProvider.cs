using System.Net;

namespace Lornetec.Licensing.Activation.Server;

internal sealed class HttpClientProvider : IHttpClientProvider
{
    public HttpClient GetHttpClient()
    {
        return new HttpClient(CreateProxyHandler());
    }

    /// <summary>
    /// Uses the OS proxy settings with the current user's credentials, so activation works behind
    /// authenticating proxies.
    /// </summary>
    internal static HttpClientHandler CreateProxyHandler()
    {
        // Use the system's default proxy settings, and default credentials of the user.
        IWebProxy proxy = WebRequest.GetSystemWebProxy();
        proxy.Credentials = CredentialCache.DefaultCredentials;

        return new HttpClientHandler
        {
            UseProxy = true,
            Proxy = proxy
        };
    }

}
