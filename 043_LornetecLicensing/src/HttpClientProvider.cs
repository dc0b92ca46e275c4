/*
 * Each call builds a new HttpClient whose handler goes through the system proxy and presents the
 * process's default credentials to that proxy.
 */
using System.Net;
using System.Net.Http;

namespace Lornetec.Licensing;

public class HttpClientProvider : IHttpClientProvider
{
	public HttpClient GetHttpClient()
	{
		return new(CreateProxyHandler());
	}

	internal static HttpClientHandler CreateProxyHandler()
	{
		IWebProxy systemWebProxy = WebRequest.GetSystemWebProxy();
		systemWebProxy.Credentials = CredentialCache.DefaultCredentials;
		return new HttpClientHandler
		{
			UseProxy = true,
			Proxy = systemWebProxy
		};
	}
}
