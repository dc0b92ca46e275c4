/*
 * Logs each request's method, path, query string and Origin header before passing it down the
 * pipeline. Afterwards it logs the status code and the CORS headers that later middleware set.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using log4net;

namespace Lornetec.HttpListener.Common;

/// <summary>
/// Middleware that logs HTTP requests including Origin headers, Private Network Access requests,
/// and CORS response headers for debugging CORS-related issues.
/// </summary>
public class RequestLoggingMiddleware
{
    private static readonly ILog Logger = log4net.LogManager.GetLogger(typeof(RequestLoggingMiddleware));
    private readonly RequestDelegate _next;

    public RequestLoggingMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        // Log incoming request details
        Logger.Debug($"[HTTP] Incoming request - Method: {context.Request.Method}, URI: {context.Request.Path}{context.Request.QueryString}");
        
        if (context.Request.Headers.TryGetValue("Origin", out var originValues))
        {
            Logger.Debug($"[HTTP] Origin header: {string.Join(", ", originValues)}");
        }
        
        // Only the presence of the Private Network Access header is checked; its value is not
        // logged.
        if (context.Request.Headers.ContainsKey("Access-Control-Request-Private-Network"))
        {
            Logger.Debug("[HTTP] Private Network Access preflight detected");
        }

        // The response logging below only sees headers that downstream middleware set before
        // returning. If an exception is thrown further down, that logging is skipped entirely.
        await _next(context);

        // Log response CORS headers
        Logger.Debug($"[HTTP] Response - Status: {context.Response.StatusCode}");
        // Multiple header values are joined with commas, the same way the Origin header is logged.
        if (context.Response.Headers.TryGetValue("Access-Control-Allow-Origin", out var corsOriginValues))
        {
            Logger.Debug($"[HTTP] CORS Response Header: Access-Control-Allow-Origin = {string.Join(", ", corsOriginValues)}");
        }
        
        if (context.Response.Headers.ContainsKey("Access-Control-Allow-Private-Network"))
        {
            Logger.Debug("[HTTP] Private Network Access header included in response");
        }
    }
}
