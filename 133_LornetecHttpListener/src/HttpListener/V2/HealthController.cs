/*
 * Serves two health endpoints over Web API. /v2/health asks a QueryService for a status record and
 * reshapes it into JSON, while the older /health only checks whether the desktop named pipe
 * accepts a connection. Both use the injected pipe name provider, which the constructor also hands
 * to the QueryService together with the task registry. Each endpoint maps its outcome to 200 or
 * 503, and turns any thrown exception into a 500 carrying a StandardErrorResponse with category
 * UNKNOWN.
 */
using System;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Web.Http;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.HttpListener.Models;
using Lornetec.HttpListener.Services;
using Lornetec.HttpListener.Services.V2;
using Lornetec.Settings;

namespace Lornetec.HttpListener.HttpListener.V2
{
    /// <summary>
    /// V2 Health controller with fast namedpipe ping-based responses
    /// </summary>
    [RoutePrefix("v2/health")]
    public class HealthController : ApiController
    {
        /// <summary>
        /// Built in the constructor for each controller instance, from the pipe name provider and
        /// task registry it was given.
        /// </summary>
        private readonly QueryService _queryService;
        private readonly IPipeNameProvider _pipeNameProvider;

        /// <summary>
        /// The provider is also kept on its own because the V1 check opens its own NamedPipeClient
        /// instead of going through the QueryService.
        /// </summary>
        public HealthController(IPipeNameProvider pipeNameProvider, LongRunningTaskRegistry taskRegistry)
        {
            _queryService = new QueryService(pipeNameProvider, taskRegistry);
            _pipeNameProvider = pipeNameProvider;
        }

        /// <summary>
        /// V2 Health endpoint using fast namedpipe ping
        /// GET /v2/health
        /// </summary>
        [Route("")]
        [HttpGet]
        public IHttpActionResult GetHealthV2()
        {
            try
            {
                var result = _queryService.GetHealth();

                // currentTask is null when no task is reported. Times are whole-second invariant
                // strings with a literal Z. duration and gracePeriod are TimeSpans truncated to
                // whole milliseconds, so 1.9 ms becomes 1.
                var response = new
                {
                    status = result.Status,
                    instance = result.Instance,
                    version = result.Version,
                    message = result.Message,
                    currentTask = result.CurrentTask == null
                        ? null
                        : new
                        {
                            taskType = result.CurrentTask.TaskType,
                            description = result.CurrentTask.Description,
                            startTime = result.CurrentTask.StartTime.ToString(
                                "yyyy-MM-ddTHH:mm:ssZ",
                                CultureInfo.InvariantCulture),
                            duration = (long)result.CurrentTask.Duration.TotalMilliseconds,
                            gracePeriod = (long)result.CurrentTask.GracePeriod.TotalMilliseconds,
                            isWithinGracePeriod = result.CurrentTask.IsWithinGracePeriod,
                            isOverdue = result.CurrentTask.IsOverdue
                        },
                    timestamp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)
                };

                // Only "healthy" and "busy" yield 200. Any other status, including null, yields
                // 503 with the same body, so callers still receive the message.
                return Content(
                    result.Status == "healthy" || result.Status == "busy"
                        ? HttpStatusCode.OK
                        : HttpStatusCode.ServiceUnavailable,
                    response);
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
                return Content(HttpStatusCode.InternalServerError, errorResponse);
            }
        }

        /// <summary>
        /// V1 Health endpoint (deprecated, kept for backward compatibility)
        /// GET /health
        /// </summary>
        [HttpGet]
        [Route("~/health")]
        public IHttpActionResult GetHealthV1()
        {
            try
            {
                // A failed pipe probe gives status "unhealthy" and 503. This path never reports
                // busy or task details.
                var isHealthy = CheckServiceHealth();

                var response = new
                {
                    status = isHealthy ? "healthy" : "unhealthy",
                    version = GetVersion()
                };

                return Content(
                    isHealthy ? HttpStatusCode.OK : HttpStatusCode.ServiceUnavailable, response);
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
                return Content(HttpStatusCode.InternalServerError, errorResponse);
            }
        }

        /// <summary>
        /// Creates a fresh client on every call. Any exception during construction or the connect
        /// attempt counts as unhealthy rather than reaching the caller.
        /// </summary>
        private bool CheckServiceHealth()
        {
            try
            {
                var client = new NamedPipeClient(_pipeNameProvider);
                return client.CanConnect();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the version of the assembly holding this controller. A missing version or any
        /// exception yields "unknown".
        /// </summary>
        private static string GetVersion()
        {
            try
            {
                return Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "unknown";
            }
            catch
            {
                return "unknown";
            }
        }
    }
}
