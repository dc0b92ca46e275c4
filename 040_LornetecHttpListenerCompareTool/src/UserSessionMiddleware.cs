/*
 * Resolves the Windows user behind each incoming request from its TCP endpoint and hands that name
 * to the shared PerRequestPipeNameProvider before passing the request on. A request to /ping is
 * answered directly with {"host_type":"service"} and skips user resolution. If no user can be
 * found, for any reason, the pipeline stops with a plain-text 503 response.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Owin;
using log4net;

namespace Lornetec.HttpListener.CompareTool
{
    public sealed class UserSessionMiddleware : OwinMiddleware
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Shared across requests; SetForRequest is called on it once for each request whose user
        /// was resolved.
        /// </summary>
        private readonly PerRequestPipeNameProvider _provider;

        public UserSessionMiddleware(OwinMiddleware next, PerRequestPipeNameProvider provider)
            : base(next)
        {
            _provider = provider;
        }

        public override async Task Invoke(IOwinContext context)
        {
            // Health check — served before any session/user resolution.
            if (context.Request.Path.Value?.Equals("/ping", StringComparison.OrdinalIgnoreCase) == true)
            {
                context.Response.StatusCode  = 200;
                context.Response.ContentType = "application/json";
                await context.Response.WriteAsync("{\"host_type\":\"service\"}");
                return;
            }

            var remoteEndpoint = GetRemoteEndpoint(context);
            var username       = GetUsernameForEndpoint(remoteEndpoint);

            if (username != null)
            {
                // Runs before Next.Invoke, so components later in the pipeline run after the name
                // for this request is set.
                _provider.SetForRequest(username);
                Log.Debug($"Request routed to user: {username}");
            }
            else
            {
                Log.Error("Failed to identify calling user's Windows session");
                // Returns without calling Next, so no downstream middleware or controller handles
                // the request.
                context.Response.StatusCode  = 503;
                context.Response.ContentType = "text/plain";
                await context.Response.WriteAsync(
                    "Service Unavailable: Could not identify the calling user's Windows session.");
                return;
            }

            await Next.Invoke(context);
        }

        private static IPEndPoint GetRemoteEndpoint(IOwinContext context)
        {
            try
            {
                // Reads the HttpListenerContext from the OWIN environment; if the host stored
                // none, the ?. chain gives null, which later produces the 503.
                var listenerContext = context.Get<HttpListenerContext>("System.Net.HttpListenerContext");
                return listenerContext?.Request?.RemoteEndPoint;
            }
            catch (Exception ex)
            {
                Log.Error("Error resolving listener context", ex);
                return null;
            }
        }

        private static string GetUsernameForEndpoint(IPEndPoint endpoint)
        {
            try
            {
                // A null endpoint and an exception both end in null, so every failure here leads
                // to the same 503 in Invoke.
                if (endpoint != null)
                {
                    return TcpSessionIdentifier.GetUsernameForConnection(
                        endpoint.Address, endpoint.Port);
                }
                Log.Warn("Could not obtain RemoteEndPoint from HttpListenerContext");
            }
            catch (Exception ex)
            {
                Log.Error("Error resolving user session", ex);
            }

            return null;
        }
    }
}
