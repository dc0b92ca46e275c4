using System;
using System.Net;
using System.Net.Http;

#nullable enable

namespace Lornetec.Dms.Imanage.Http;

/// <summary>
/// Process-wide <see cref="HttpClient" /> used by the iManage REST/WS transport. Configured
/// to honor the active OS proxy resolved from <see cref="WebRequest.DefaultWebProxy" />.
/// </summary>
internal static class ImanageHttpTransport
{
    /// <summary>
    /// Lazy's default mode is thread-safe, so concurrent first calls still build only one client
    /// and handler.
    /// </summary>
    private static readonly Lazy<HttpClient> ClientInstance = new(BuildClient);

    /// <summary>
    /// The process-wide <see cref="HttpClient" />. Created on first use.
    /// </summary>
    public static HttpClient Client => ClientInstance.Value;

    private static HttpClient BuildClient()
    {
        // The proxy is read once when the client is built, and later changes to DefaultWebProxy
        // are not seen. The ten-minute lifetime recycles pooled connections so that DNS changes
        // get picked up.
        var handler = new SocketsHttpHandler
                          {
                              UseProxy = true,
                              Proxy = WebRequest.DefaultWebProxy,
                              PooledConnectionLifetime = TimeSpan.FromMinutes(10),
                              ConnectTimeout = TimeSpan.FromSeconds(15),
                            };

        var client = new HttpClient(handler);

        // HttpClient.Timeout bounds the whole transaction including body reads. iManage
        // REST responses can be large (folder lists), so give the body read plenty of room;
        // the OS-level ConnectTimeout still catches dead peers.
        client.Timeout = TimeSpan.FromMinutes(2);
        return client;
    }
}
