using System;
using System.Net;
using System.Net.Http;

#nullable enable

namespace Lornetec.Dms.Quaritra.Rest
{
    /// <summary>
    /// The single shared, pooled <see cref="HttpClient"/> for Renvobex 365 tenant egress, used by both the
    /// transaction client and the configuration provider
    /// (<c>HttpQuaritraConfigurationProvider</c>). The shared client is the long-lived holder of the
    /// handler's connection pool, and pooled connections are recycled periodically so DNS changes still
    /// take effect.
    /// </summary>
    internal static class QuaritraHttpTransport
    {
        /// <summary>
        /// Lazy's default thread-safe mode builds exactly one client even under concurrent first
        /// access.
        /// </summary>
        private static readonly Lazy<HttpClient> client = new Lazy<HttpClient>(CreateClient);

        /// <summary>
        /// The process-wide pooled client, created on first use. Proxy settings ride on the
        /// <see cref="SocketsHttpHandler"/>.
        /// </summary>
        public static HttpClient Client => client.Value;

        /// <summary>Builds the shared client with the system proxy and the tenant pooling policy.</summary>
        private static HttpClient CreateClient()
        {
            // PooledConnectionLifetime of 10 minutes forces pooled connections to be reopened, so
            // a long-lived client still picks up DNS changes.
            var handler = new SocketsHttpHandler
            {
                UseProxy = true,
                Proxy = WebRequest.DefaultWebProxy,
                PooledConnectionLifetime = TimeSpan.FromMinutes(10),
                ConnectTimeout = TimeSpan.FromSeconds(15),
            };

            // The 2-minute Timeout covers the whole request, including reading a buffered body,
            // while ConnectTimeout bounds only connection setup.
            return new HttpClient(handler) { Timeout = TimeSpan.FromMinutes(2) };
        }
    }
}
