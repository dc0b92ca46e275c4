using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using log4net;

namespace Lornetec.HttpListener.Common;

/// <summary>
/// Middleware that adds Private Network Access (PNA) headers to CORS preflight responses.
/// This is required for Chromium-based browsers (Edge, Chrome) when the API URL is configured
/// using a public DNS name but points at a private IP like
/// 127.0.0.1 or 192.168.x.x — the browser classifies that as a Private Network Access request
/// even though it looks like an ordinary host on 443.
/// </summary>
public class PrivateNetworkAccessMiddleware
{
    private static readonly ILog Logger = log4net.LogManager.GetLogger(typeof(PrivateNetworkAccessMiddleware));
    private readonly RequestDelegate _next;

    public PrivateNetworkAccessMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        // Register a callback that runs right before the response headers are sent,
        // so the PNA header is added whenever the response starts.
        context.Response.OnStarting(() =>
        {
            // The allow header is sent only when the browser asks with
            // Access-Control-Request-Private-Network; ordinary requests get no extra header.
            if (context.Request.Headers.ContainsKey("Access-Control-Request-Private-Network"))
            {
                Logger.Debug("CORS: Adding Access-Control-Allow-Private-Network for PNA preflight");
                context.Response.Headers.Append("Access-Control-Allow-Private-Network", "true");
            }

            return Task.CompletedTask;
        });

        await _next(context);
    }
}
