/*
 * For each request, finds the Windows user who opened the TCP connection and records that user on
 * the shared PerRequestPipeNameProvider before passing the request on. The remote address and port
 * are looked up through TcpSessionIdentifier. If no endpoint or no user is found, the request ends
 * here with 503, and later middleware and controllers never run. /ping is answered directly,
 * before any lookup.
 */
using System.Net;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.HttpListener.Common;
using log4net;
using Microsoft.AspNetCore.Http;

namespace Lornetec.HttpListener.CompareTool;

/// <summary>
/// Per-request middleware that resolves the calling Windows user and sets the pipe name
/// on <see cref="PerRequestPipeNameProvider"/>, so each user's requests are routed to
/// their own named pipe.
/// </summary>
public sealed class UserSessionMiddlewareAspNetCore
{
    private static readonly ILog _log = LogManager.GetLogger(typeof(UserSessionMiddlewareAspNetCore));

    private readonly RequestDelegate _next;
    private readonly PerRequestPipeNameProvider _provider;

    public UserSessionMiddlewareAspNetCore(RequestDelegate next, PerRequestPipeNameProvider provider)
    {
        _next = next;
        _provider = provider;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        // /ping health check works for all users regardless of session
        if (context.Request.Path.Value?.Equals("/ping", StringComparison.OrdinalIgnoreCase) == true)
        {
            // This reply takes the place of the mapped /ping route's host_type "desktop" answer
            // whenever this middleware is installed.
            context.Response.StatusCode = StatusCodes.Status200OK;
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync("{\"host_type\":\"service\"}");
            return;
        }

        var endpoint = ResolveRemoteEndpoint(context);
        var username = endpoint != null
            ? TcpSessionIdentifier.GetUsernameForConnection(endpoint.Address, endpoint.Port)
            : null;

        if (username != null)
        {
            // Set before _next so the AsyncLocal value flows into the rest of this request's async
            // work.
            _provider.SetForRequest(username);
            _log.Debug($"Request routed to user: {username}");
        }
        else
        {
            _log.Error("Failed to identify calling user's Windows session");
            context.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
            context.Response.ContentType = "text/plain";
            await context.Response.WriteAsync(
                "Service Unavailable: Could not identify the calling user's Windows session.");
            return;
        }

        await _next(context);
    }

    private static IPEndPoint? ResolveRemoteEndpoint(HttpContext c)
    {
        try
        {
            var conn = c.Connection;
            // A missing address or port 0 counts as having no TCP peer and leads to the 503 path.
            if (conn?.RemoteIpAddress != null && conn.RemotePort != 0)
            {
                return new IPEndPoint(conn.RemoteIpAddress, conn.RemotePort);
            }
        }
        catch (Exception ex)
        {
            _log.Error("Error resolving connection", ex);
        }

        return null;
    }
}
