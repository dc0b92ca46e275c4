using System;
using System.Linq;
using System.Net.Http;
using System.Web.Cors;
using System.Web.Http.Cors;

using log4net;

namespace Lornetec.HttpListener.Common
{
    /// <summary>
    /// Custom CORS policy provider that handles Private Network Access (PNA).
    /// 
    /// This provider handles CORS requests against a whitelist of origins, including the
    /// Private Network Access header that Chromium browsers send.
    /// </summary>
    public class PrivateNetworkAccessCorsPolicyProvider : ICorsPolicyProvider
    {
        /// <summary>
        /// Our standard log4net logger used for this class.
        /// </summary>
        private static readonly ILog mLog =
            LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);



        /// <summary>
        /// The list of origins that are allowed (whitelist).
        /// </summary>
        /// <remarks>
        /// We use a whitelist rather than allowing all origins for security.
        /// Only list the domains that actually need to access your API.
        /// </remarks>
        private static readonly string[] AllowedOriginsConst = new[]
        {
            "http://localhost",
            "https://localhost",
            "http://127.0.0.1",
            "https://127.0.0.1",
            "https://lornetec.com",
            "https://*.lornetec.com"
        };

        /// <summary>
        /// Request headers whose values are never written to the log.
        /// </summary>
        private static readonly string[] SensitiveHeaders = new[]
        {
            "Authorization",
            "Proxy-Authorization",
            "Cookie"
        };

        /// <summary>
        /// Constructor for our CORS policy provider that specifies the origins we allow
        /// as well as Private Network Access support.
        /// </summary>
        public PrivateNetworkAccessCorsPolicyProvider()
        {
            mLog.Info("PrivateNetworkAccessCorsPolicyProvider initialized - Custom CORS with PNA support active");
        }

        /// <summary>
        /// Returns the CORS policy for a given request.
        /// </summary>
        /// <param name="request">The HTTP request message</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns></returns>
        public System.Threading.Tasks.Task<CorsPolicy> GetCorsPolicyAsync(HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
        {
            // log origin
            string origin = null;
            // Only the first Origin value is used when several are present.
            if (request.Headers.TryGetValues("Origin", out var originValues))
            {
                origin = originValues?.FirstOrDefault();
            }

            // The origin is logged as received, before it has been checked.
            mLog.Debug($"[CORS] Request received - Method: {request.Method}, URI: {request.RequestUri}, Origin: {origin ?? "(none)"}");

            // log each header
            foreach (var header in request.Headers)
            {
                // Values of credential-carrying headers are replaced so they never reach the log;
                // the header name is still written.
                var headerValue = SensitiveHeaders.Contains(header.Key, StringComparer.OrdinalIgnoreCase)
                    ? "(redacted)"
                    : string.Join(", ", header.Value);
                mLog.Debug($"[CORS] Header: {header.Key} = {headerValue}");
            }

            // If no origin, it's not a CORS request (same-origin or direct API call)
            if (string.IsNullOrEmpty(origin))
            {
                mLog.Debug("CORS: No origin header - allowing as same-origin request");
                // With no Origin header the browser applies no CORS checks, so an open policy here
                // changes nothing for same-origin or non-browser callers.
                return System.Threading.Tasks.Task.FromResult(new CorsPolicy
                {
                    AllowAnyOrigin = true,
                    AllowAnyMethod = true,
                    AllowAnyHeader = true
                });
            }

            // Validate the origin is allowed (whitelist)
            if (!IsOriginAllowed(origin))
            {
                // An empty policy lists no origins, so the CORS layer sends no allow headers and
                // the browser blocks the response.
                mLog.Warn($"CORS: Origin not allowed: {origin}");
                // Return a policy that denies the request
                return System.Threading.Tasks.Task.FromResult(new CorsPolicy());
            }

            // Origins that pass the list are still echoed back as a single explicit origin, never
            // as "*".
            mLog.Debug($"CORS: Origin allowed: {origin}");

            // Create CORS policy for this specific request
            var policy = new CorsPolicy
            {
                // Allow all methods and headers (more permissive but reasonable for API use)
                AllowAnyMethod = true,
                AllowAnyHeader = true,

                // Don't allow credentials from arbitrary origins (security)
                SupportsCredentials = false
            };

            // Add the validated origin explicitly
            policy.Origins.Add(origin);

            // Handle Private Network Access preflight requests
            if (request.Headers.Contains("Access-Control-Request-Private-Network"))
            {
                mLog.Debug("CORS: Private Network Access preflight request detected");
                // CorsPolicy has no member for this response header, so it is written on the OWIN
                // response, which keeps it when the preflight response is sent.
                request.GetOwinContext()?.Response.Headers.Append("Access-Control-Allow-Private-Network", "true");
            }

            // Expose the PNA response headers for JavaScript to read
            policy.ExposedHeaders.Add("Access-Control-Allow-Private-Network");

            // The policy is built in full for every request; nothing is cached between calls.
            return System.Threading.Tasks.Task.FromResult(policy);
        }

        /// <summary>
        /// Checks if the specified origin is allowed based on our whitelist.
        /// </summary>
        /// <param name="origin">The origin URL to check</param>
        /// <returns>True if allowed, false otherwise</returns>
        private static bool IsOriginAllowed(string origin)
        {
            // An empty origin never matches, even though the caller already rules this case out.
            if (string.IsNullOrEmpty(origin))
            {
                return false;
            }

            // Parse the origin into its components
            if (!Uri.TryCreate(origin, UriKind.Absolute, out Uri originUri))
            {
                // Origins that are not absolute URIs, such as "null" from sandboxed pages, are
                // refused here.
                return false;
            }

            // The port is read but never compared, so any port on an allowed host passes.
            var scheme = originUri.Scheme;
            var host = originUri.Host;
            var port = originUri.Port;

            // Check against allowed origins list
            foreach (var allowedOrigin in AllowedOriginsConst)
            {
                // Handle wildcard subdomains
                if (Uri.TryCreate(allowedOrigin.Replace("*", "wildcard"), UriKind.Absolute, out Uri allowedUri))
                {
                    var allowedScheme = allowedUri.Scheme;
                    var allowedHost = allowedUri.Host;

                    // Check scheme match
                    if (scheme != allowedScheme)
                    {
                        continue;
                    }

                    // Handle wildcard subdomain matching
                    if (allowedHost == "wildcard.lornetec.com")
                    {
                        // Allow any lornetec.com subdomain
                        if (host.EndsWith(".lornetec.com", StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                    else if (allowedHost == host)
                    {
                        // Exact host match
                        // For localhost/127.0.0.1, port doesn't matter (development flexibility)
                        if (host == "localhost" || host == "127.0.0.1")
                        {
                            return true;
                        }

                        // For lornetec.com and its subdomains, allow any port (development flexibility)
                        if (host.EndsWith(".lornetec.com", StringComparison.OrdinalIgnoreCase) ||
                            host.Equals("lornetec.com", StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
            }

            // Origins matching no entry in the list, or present in it only under another scheme,
            // end up here.
            return false;
        }
    }
}
