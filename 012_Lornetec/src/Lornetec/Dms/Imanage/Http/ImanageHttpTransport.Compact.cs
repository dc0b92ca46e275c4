/*
 * Builds one process-wide HttpClient on first use that goes through the system default proxy,
 * recycles pooled connections every ten minutes, and limits connection setup to fifteen seconds.
 */
namespace Lornetec.Dms.Imanage.Http;

using System;
using System.Net;
using System.Net.Http;

internal static class ImanageHttpTransport
{
    /// <summary>
    /// Lazy's default thread-safe mode runs CreateClient at most once, even when several threads
    /// read Client together.
    /// </summary>
    private static readonly Lazy<HttpClient> ClientLazy = new(CreateClient);

    public static HttpClient Client => ClientLazy.Value;

    private static HttpClient CreateClient()
        => new(
            new SocketsHttpHandler
            {
                UseProxy = true,
                Proxy = WebRequest.DefaultWebProxy,
                PooledConnectionLifetime = TimeSpan.FromMinutes(10),
                ConnectTimeout = TimeSpan.FromSeconds(15),
            })
        {
            // This bounds the whole request, including reading the response body, while
            // ConnectTimeout covers only connection setup.
            Timeout = TimeSpan.FromMinutes(2),
        };
}
