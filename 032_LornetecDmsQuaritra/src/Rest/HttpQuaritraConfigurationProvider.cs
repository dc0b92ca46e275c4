using System;
using System.Collections.Concurrent;
using System.Net.Http;

#nullable enable

namespace Lornetec.Dms.Quaritra.Rest
{
    /// <summary>
    /// Retrieves an Renvobex 365 tenant's inbound configuration from its <c>/api/configuration</c>
    /// endpoint over HTTP GET, caching the result per tenant.
    /// </summary>
    public sealed class HttpQuaritraConfigurationProvider : IQuaritraConfigurationProvider
    {
        /// <summary>
        /// Keyed by tenant origin, so every URL on the same scheme and authority shares one entry;
        /// entries are never evicted, so a changed tenant configuration is seen only by a new
        /// provider.
        /// </summary>
        private readonly ConcurrentDictionary<string, QuaritraConfiguration> cache;
        private readonly HttpClient client;

        /// <summary>
        /// Creates a provider that fetches a tenant's <c>/api/configuration</c> and caches it per
        /// tenant origin. An explicit <paramref name="httpClient"/> overrides the process-wide shared
        /// client; leaving it null uses <see cref="QuaritraHttpTransport.Client"/>, shared with the
        /// REST client so one pooled handler serves both.
        /// </summary>
        /// <param name="httpClient">
        /// An optional HTTP client for targeted tests; leave it null to share the process-wide pooled
        /// client used by the connector.
        /// </param>
        public HttpQuaritraConfigurationProvider(HttpClient? httpClient = null)
        {
            cache = new ConcurrentDictionary<string, QuaritraConfiguration>();
            // The provider does not own the client and never disposes it, so the shared client
            // stays usable by the REST client.
            client = httpClient ?? QuaritraHttpTransport.Client;
        }

        /// <summary>
        /// Returns the tenant's inbound configuration, fetching it on first use per tenant.
        /// </summary>
        /// <param name="tenantUrl">The URL of the tenant whose configuration is requested.</param>
        /// <returns>
        /// The tenant's inbound configuration, fetched from its <c>/api/configuration</c> endpoint on
        /// first use per tenant and then cached.
        /// </returns>
        /// <exception cref="QuaritraRestException">
        /// Thrown when the configuration cannot be retrieved or parsed.
        /// </exception>
        public QuaritraConfiguration Get(Uri tenantUrl)
        {
            // When no origin key can be derived, the lower-cased absolute URI is the key, so URLs
            // that differ only in case share one entry.
            string key = QuaritraTenants.OriginKey(tenantUrl.AbsoluteUri) ?? tenantUrl.AbsoluteUri.ToLowerInvariant();

            // GetOrAdd may run Fetch more than once for the same key under concurrent first use,
            // but only one result is stored. A Fetch that throws stores nothing, so the next call
            // retries.
            return cache.GetOrAdd(key, _ => Fetch(tenantUrl));
        }

        /// <summary>
        /// Performs the synchronous <c>/api/configuration</c> round trip and parses the payload.
        /// </summary>
        /// <param name="tenantUrl">The URL of the tenant whose configuration is fetched.</param>
        /// <returns>The tenant's inbound configuration.</returns>
        /// <exception cref="QuaritraRestException">
        /// Thrown when the request fails or the configuration cannot be parsed.
        /// </exception>
        private QuaritraConfiguration Fetch(Uri tenantUrl)
        {
            Uri endpoint = QuaritraApi.Endpoint(tenantUrl, "configuration");
            using HttpResponseMessage response = client.GetAsync(endpoint).GetAwaiter().GetResult();
            // The body is read before the status check so that a failure message can include it.
            string body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();

            if (!response.IsSuccessStatusCode)
            {
                // Failures are thrown rather than returned, so a failed fetch is never cached.
                throw QuaritraApi.Failure(endpoint, response, body);
            }

            return QuaritraConfiguration.Parse(body);
        }
    }
}
