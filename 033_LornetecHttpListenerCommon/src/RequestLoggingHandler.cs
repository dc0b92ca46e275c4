using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace Lornetec.HttpListener.Common
{
    /// <summary>
    /// This handler uses log4net to log all incoming HTTP requests despite how they are handled.
    /// </summary>
    public class RequestLoggingHandler : DelegatingHandler
    {
        /// <summary>
        /// Our standard log4net logger used for this class.
        /// </summary>
        private static readonly ILog mLog =
            LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Wraps the whole pipeline, so requests rejected by CORS or routed to the fallback are
        /// logged as well.
        /// </summary>
        protected override async Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            mLog.Debug($"[HTTP] Incoming request - Method: {request.Method}, URI: {request.RequestUri}");

            // Log Origin header if present
            if (request.Headers.TryGetValues("Origin", out var origins))
            {
                mLog.Debug($"[HTTP] Origin header: {string.Join(", ", origins)}");
            }

            // Log Private Network Access headers
            if (request.Headers.Contains("Access-Control-Request-Private-Network"))
            {
                mLog.Debug($"[HTTP] Private Network Access preflight detected");
            }

            // Everything after this line only sees the response, after the controllers and the
            // CORS handling have run.
            var response = await base.SendAsync(request, cancellationToken);

            // Cast to int so the log shows the numeric status, e.g. 404 Not Found.
            mLog.Debug($"[HTTP] Response - Status: {(int)response.StatusCode} {response.ReasonPhrase}");

            // Log CORS headers in response
            if (response.Headers.Contains("Access-Control-Allow-Origin"))
            {
                // Safe to read here because Contains has just confirmed the header is present;
                // GetValues throws when it is absent.
                var values = response.Headers.GetValues("Access-Control-Allow-Origin");
                mLog.Debug($"[HTTP] CORS Response Header: Access-Control-Allow-Origin = {string.Join(", ", values)}");
            }

            if (response.Headers.Contains("Access-Control-Allow-Private-Network"))
            {
                mLog.Debug($"[HTTP] Private Network Access header included in response");
            }

            // The response is returned unchanged; this handler only logs and never alters headers
            // or status.
            return response;
        }
    }
}
