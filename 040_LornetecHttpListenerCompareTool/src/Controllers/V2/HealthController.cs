/*
 * Serves two health endpoints over the desktop application's named-pipe channel. The v2 route asks
 * a QueryService for status, instance, version and any running long task, and shapes them into a
 * JSON body. The root /health route only tries to open a pipe connection and reports the API
 * assembly version. Both routes share the injected pipe-name provider. Each maps its result to 200
 * or 503 and turns any thrown exception into a 500 with a generic error body.
 */
using System;

using System.Globalization;

using System.Net;

using Microsoft.AspNetCore.Http;

using Microsoft.AspNetCore.Mvc;

using Lornetec.CompareTool.Ipc.NamedPipe;

using Lornetec.HttpListener.CompareTool.Models;

using Lornetec.HttpListener.CompareTool.Services;

using Lornetec.HttpListener.CompareTool.Services.V2;

namespace Lornetec.HttpListener.CompareTool.Controllers.V2
{
    /// <summary>
    /// Controller for V2 health API endpoints
    /// </summary>
    [Route("v2/health")]
    [ApiController]
    public class HealthController : ControllerBase
    {
        /// <summary>
        /// Built once per controller instance from the same provider and task registry the
        /// constructor receives; only the v2 endpoint uses it.
        /// </summary>
        private readonly QueryService _queryService;

        /// <summary>
        /// Kept separately because the v1 check opens its own pipe client and the v2 response
        /// reports the provider's concrete type.
        /// </summary>
        private readonly IPipeNameProvider _pipeNameProvider;

        public HealthController(IPipeNameProvider pipeNameProvider, LongRunningTaskRegistry taskRegistry)
        {
            _queryService = new QueryService(pipeNameProvider, taskRegistry);
            _pipeNameProvider = pipeNameProvider;
        }

        /// <summary>
        /// Get API health information and status (V2)
        /// </summary>
        /// <returns>Health status with component details</returns>
        [HttpGet("")]
        public IActionResult GetHealthV2()
        {
            try
            {
                var healthResult = _queryService.GetHealth();

                // apiMode is decided by the provider's runtime type: a PerRequestPipeNameProvider
                // reports "service", any other provider "desktop". currentTask is null when no
                // task is running; otherwise its times are whole milliseconds, e.g. a Duration of
                // 1.5 s becomes 1500, and the cast truncates any fraction.
                var healthResponse = new
                {
                    status = healthResult.Status,
                    apiMode = _pipeNameProvider is PerRequestPipeNameProvider ? "service" : "desktop",
                    instance = healthResult.Instance,
                    service = healthResult.Version,
                    message = healthResult.Message,
                    currentTask = healthResult.CurrentTask == null ? null : new
                    {
                        type = healthResult.CurrentTask.TaskType,
                        description = healthResult.CurrentTask.Description,
                        startTime = healthResult.CurrentTask.StartTime.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                        duration = (long)healthResult.CurrentTask.Duration.TotalMilliseconds,
                        gracePeriod = (long)healthResult.CurrentTask.GracePeriod.TotalMilliseconds,
                        isWithinGracePeriod = healthResult.CurrentTask.IsWithinGracePeriod,
                        isOverdue = healthResult.CurrentTask.IsOverdue
                    },
                    timestamp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)
                };

                // Return appropriate status code based on health
                var statusCode = healthResult.Status == "healthy" || healthResult.Status == "busy" 
                    ? HttpStatusCode.OK 
                    : HttpStatusCode.ServiceUnavailable;

                // The status comparison is exact and case-sensitive: only "healthy" and "busy"
                // give 200, so a busy service still counts as up, while any other status,
                // including null, gives 503.
                return StatusCode((int)statusCode, healthResponse);
            }
            catch (Exception)
            {
                // Exception details are dropped; callers only see the UNKNOWN category and a fixed
                // message with status 500.
                var errorResponse = new StandardErrorResponse
                {
                    Errors = new System.Collections.Generic.List<StandardError>
                    {
                        new StandardError
                        {
                            Category = "UNKNOWN",
                            Message = "Health check failed"
                        }
                    }
                };
                return StatusCode(StatusCodes.Status500InternalServerError, errorResponse);
            }
        }

        /// <summary>
        /// Simple health check endpoint (V1 compatibility)
        /// </summary>
        /// <returns>Basic health status</returns>
        [HttpGet("/health")]
        public IActionResult GetHealthV1()
        {
            try
            {
                // Healthy here means only that a pipe connection can be made; no query is sent.
                bool healthy = CanConnect();

                var response = new
                {
                    status = healthy ? "healthy" : "unhealthy",
                    service = GetServiceVersion()
                };

                var statusCode = healthy ? HttpStatusCode.OK : HttpStatusCode.ServiceUnavailable;
                return StatusCode((int)statusCode, response);
            }
            catch (Exception)
            {
                var errorResponse = new StandardErrorResponse
                {
                    Errors = new System.Collections.Generic.List<StandardError>
                    {
                        new StandardError
                        {
                            Category = "UNKNOWN",
                            Message = "Health check failed"
                        }
                    }
                };
                return StatusCode(StatusCodes.Status500InternalServerError, errorResponse);
            }
        }

        /// <summary>
        /// Any exception from building the client or probing the pipe is swallowed and reported as
        /// unhealthy, so it never reaches the caller's catch block.
        /// </summary>
        private bool CanConnect()
        {
            try
            {
                var client = new NamedPipeClient(_pipeNameProvider, NamedPipeServerConstants.Instance);
                return client.CanConnect();
            }
            catch
            {
                return false;
            }
        }

        private static string GetServiceVersion()
        {
            // Get service version from the API assembly
            try
            {
                var apiVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                // The assembly name's Version can be null, in which case "unknown" is returned
                // instead of an empty value.
                return apiVersion?.ToString() ?? "unknown";
            }
            catch
            {
                return "unknown";
            }
        }
    }
}
