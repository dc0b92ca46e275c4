using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using log4net;

namespace Lornetec.HttpListener.Common
{
    /// <summary>
    /// Handles BadHttpRequestException that occurs when client disconnects while streaming request body.
    /// This middleware catches these exceptions early in the pipeline to prevent them from propagating
    /// to the unhandled exception handler.
    /// </summary>
    public class BadHttpRequestExceptionMiddleware
    {
        private static readonly ILog Logger = log4net.LogManager.GetLogger(typeof(BadHttpRequestExceptionMiddleware));
        private readonly RequestDelegate _next;

        public BadHttpRequestExceptionMiddleware(RequestDelegate next)
        {
            this._next = next;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            try
            {
                // Only BadHttpRequestException is caught here; every other exception passes up
                // unchanged to the outer handler.
                await this._next(context);
            }
            catch (BadHttpRequestException ex)
            {
                // This typically happens when:
                // 1. Client started sending a request body (e.g., POST/PUT with JSON)
                // 2. Client disconnected before completing the request
                // 3. Kestrel tried to read the incomplete body, which triggers an error
                Logger.Warn($"Bad HTTP request (client likely disconnected): {ex.Message}");
                
                // Don't try to write a response if one has already been started
                if (context.Response.HasStarted)
                {
                    // Rethrowing keeps the exception going once headers are sent, since status and
                    // content type can no longer change and a half-written body must not be mixed
                    // with the error JSON.
                    throw;
                }

                // Return a 400 Bad Request response
                context.Response.StatusCode = 400;
                context.Response.ContentType = "application/json";
                
                // A dictionary serializes to a single "error" property, so clients read the same
                // shape as other JSON error replies.
                var json = new Dictionary<string, object> 
                { 
                    ["error"] = "Request body was incomplete or the connection was closed. This can happen if you navigate away from the add-in before the request completes." 
                };

                await context.Response.WriteAsync(
                    JsonSerializer.Serialize(json));
            }
        }
    }

    /// <summary>
    /// Extension methods for the BadHttpRequestExceptionMiddleware.
    /// </summary>
    public static class HttpListenerMiddlewareExtensions
    {
        /// <summary>
        /// Adds the BadHttpRequestExceptionMiddleware to the application pipeline.
        /// This should be added early in the pipeline, before UseRouting.
        /// </summary>
        public static IApplicationBuilder UseBadHttpRequestExceptionHandler(this IApplicationBuilder app)
        {
            // Middleware runs in registration order, so this must come before anything that reads
            // the request body for the catch to see body read failures.
            return app.UseMiddleware<BadHttpRequestExceptionMiddleware>();
        }

        /// <summary>
        /// Adds the RequestLoggingMiddleware to the application pipeline.
        /// This logs HTTP requests including Origin headers, Private Network Access requests, and CORS response headers.
        /// </summary>
        public static IApplicationBuilder UseRequestLogging(this IApplicationBuilder app)
        {
            return app.UseMiddleware<RequestLoggingMiddleware>();
        }

        /// <summary>
        /// Adds the PrivateNetworkAccessMiddleware to the application pipeline.
        /// This should be placed before UseCors() to ensure PNA headers are added correctly.
        /// </summary>
        public static IApplicationBuilder UsePrivateNetworkAccess(this IApplicationBuilder app)
        {
            // The OnStarting hook it registers fires for any later response, including CORS
            // preflight replies that end the pipeline early, provided it runs before UseCors.
            return app.UseMiddleware<PrivateNetworkAccessMiddleware>();
        }
    }
}
