/*
 * Gates each request by the Windows user who owns its TCP connection. /ping is answered directly
 * with a fixed JSON body, and paths under /health/ pass through untouched. For every other
 * request, the remote address and port are resolved to a username, which is stored in the
 * per-request session provider before the rest of the pipeline runs. If no username can be found,
 * the request ends with a 503 plain-text reply and the next component is not called.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Lornetec.HttpListener.Common;
using log4net;
using Microsoft.AspNetCore.Http;

namespace Lornetec.HttpListener.Sweeper
{
    public sealed class SweeperSessionMiddleware
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SweeperSessionMiddleware));

        private readonly RequestDelegate _next;
        private readonly PerRequestSweeperSessionProvider _provider;

        public SweeperSessionMiddleware(RequestDelegate next, PerRequestSweeperSessionProvider provider)
        {
            _next = next;
            _provider = provider;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            // Exact, case-insensitive match on the path: /PING is answered here, but /ping/ goes
            // on to the user lookup.
            if (context.Request.Path.Value?.Equals("/ping", StringComparison.OrdinalIgnoreCase) == true)
            {
                context.Response.StatusCode = 200;
                context.Response.ContentType = "application/json";
                await context.Response.WriteAsync("{\"host_type\":\"service\"}");
                return;
            }

            if (context.Request.Path.Value?.StartsWith("/health/", StringComparison.OrdinalIgnoreCase) == true)
            {
                await _next(context);
                return;
            }

            var remoteEndPoint = GetConnectionEndPoint(context);
            var username = GetUsername(remoteEndPoint);
            if (username != null)
            {
                // The provider is set before _next runs, so later components can read this
                // request's user.
                _provider.SetForRequest(username);
                log.Debug("Sweeper request routed to user: " + username);
            }
            else
            {
                log.Error("Failed to identify calling user's Windows session for Sweeper request");
                context.Response.StatusCode = 503;
                context.Response.ContentType = "text/plain";
                await context.Response.WriteAsync("Service Unavailable: Could not identify the calling user's Windows session.");
                return;
            }

            await _next(context);
        }

        private static IPEndPoint GetConnectionEndPoint(HttpContext context)
        {
            try
            {
                var remoteIpAddress = context.Connection?.RemoteIpAddress;
                // A port of zero counts as unknown, which returns null and leads to the 503 reply.
                if (remoteIpAddress != null && context.Connection.RemotePort != 0)
                {
                    return new IPEndPoint(remoteIpAddress, context.Connection.RemotePort);
                }
            }
            catch (Exception ex)
            {
                log.Error("Error resolving connection", ex);
            }

            return null;
        }

        /// <summary>
        /// Lookup exceptions are logged and turned into null, so every failure path ends in the
        /// same 503 response.
        /// </summary>
        private static string GetUsername(IPEndPoint remoteEndPoint)
        {
            try
            {
                if (remoteEndPoint != null)
                {
                    return TcpSessionIdentifier.GetUsernameForConnection(
                        remoteEndPoint.Address, remoteEndPoint.Port);
                }
                else
                {
                    log.Warn("Could not obtain RemoteEndPoint from HttpListenerContext");
                }
            }
            catch (Exception ex)
            {
                log.Error("Error resolving user session", ex);
            }

            return null;
        }
    }
}
