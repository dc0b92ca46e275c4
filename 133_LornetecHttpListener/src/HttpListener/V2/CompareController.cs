/*
 * Exposes an HTTP API under v2/compare that starts a document comparison and then lets callers
 * poll, cancel, list exports for, export from, fetch changes for, or open in a viewer a job named
 * by jobId. Every action hands its work to one QueryService built in the constructor and turns the
 * result or exception into JSON. A null result becomes 404, validation faults become 400, and
 * anything else becomes 500 with a StandardErrorResponse. The export and viewer actions wrap their
 * work in RegisterTask/UnregisterTask on the shared LongRunningTaskRegistry, so the entry is
 * removed on return, on a null result and on an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using Lornetec.HttpListener.Configuration;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Newtonsoft.Json;
using System.Net;
using System.Threading.Tasks;
using System.Reflection;
using log4net;
using Lornetec.HttpListener.Models;
using Lornetec.HttpListener.Services;
using Lornetec.HttpListener.Exceptions;
using Lornetec.HttpListener.Services.V2;

namespace Lornetec.HttpListener.HttpListener.V2
{
    /// <summary>
    /// Every action route below is relative to this prefix, so for example the cancel action
    /// answers POST v2/compare/{jobId}/cancel.
    /// </summary>
    [RoutePrefix("v2/compare")]
    public class CompareController : ApiController
    {
        /// <summary>
        /// Static, so one logger serves every controller instance; its name comes from the
        /// declaring type found by reflection.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Built here from the injected services rather than injected itself; every endpoint's real
        /// work goes through this instance.
        /// </summary>
        private readonly QueryService _queryService;
        /// <summary>
        /// The same registry object is also handed to QueryService, so tasks registered here and
        /// anything QueryService records share one registry.
        /// </summary>
        private readonly LongRunningTaskRegistry _taskRegistry;

        /// <summary>
        /// Initializes the compare controller with the provided services.
        /// </summary>
        public CompareController(IPipeNameProvider pipeNameProvider, IFileTokenService fileTokenService, LongRunningTaskRegistry taskRegistry)
        {
            // taskRegistry goes to both QueryService and the field below, which keeps the two
            // views of running tasks in step.
            _queryService = new QueryService(pipeNameProvider, fileTokenService, taskRegistry);
            _taskRegistry = taskRegistry;
        }

        /// <summary>
        /// Unified comparison endpoint that handles all comparison modes.
        /// </summary>
        [Route("")]
        [HttpPost]
        public async Task<IHttpActionResult> Compare([FromBody] CompareRequest request)
        {
            Log.Debug("Universal compare request received");
            // These log calls sit before the try block, so an exception thrown while serializing
            // the payload is not turned into one of the error responses below.
            Log.Debug($"Request payload: {JsonConfiguration.Serialize(request)}");

            try
            {
                // A missing body binds to null in Web API, so reject it with 400 and a VALIDATION
                // error before the service ever sees it.
                if (request == null)
                {
                    var errorResponse = new StandardErrorResponse
                    {
                        Errors = new List<StandardError>
                        {
                            new StandardError
                            {
                                Category = "VALIDATION",
                                Message = "Request body must contain comparison parameters"
                            }
                        }
                    };
                    return Content(HttpStatusCode.BadRequest, errorResponse);
                }

                // Process comparison using the universal compare service
                var comparisonResult = await _queryService.ProcessComparison(request);

                // Return result - special case: success returns only message, not full error object
                var response = new
                {
                    comparisonId = comparisonResult.ComparisonId,
                    status = comparisonResult.Status,
                    success = comparisonResult.Status == "success",
                    message = comparisonResult.Message ?? "",
                    // Only include error if it's actually an error (backward compatibility)
                    error = comparisonResult.Status == "error" ? comparisonResult.Message : null
                };

                Log.Debug($"Compare request processed: {comparisonResult.Status}");
                // This 200 is returned for every status the service reports, including "error".
                // success is true only when Status equals "success" exactly, and error is filled
                // only when Status equals "error". For example, Status "pending" with a null
                // Message gives success false, message "" and error null.
                return Ok(response);
            }
            catch (ArgumentException ex)
            {
                // An ArgumentException from anywhere in the try block is treated as bad client
                // input and its message is passed through to the caller. ArgumentNullException
                // derives from ArgumentException, so it lands here too.
                Log.Warn($"Invalid compare request: {ex.Message}");
                var errorResponse = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new StandardError
                        {
                            Category = "VALIDATION",
                            Message = ex.Message
                        }
                    }
                };
                return Content(HttpStatusCode.BadRequest, errorResponse);
            }
            catch (TokenExpiredException ex)
            {
                // The catch blocks go from most specific to least, so a TokenExpiredException is
                // handled here and never reaches the generic 500 branch.
                Log.Error("Token expiration error in compare request", ex);
                var errorResponse = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new StandardError
                        {
                            // The Details dictionary carries the expired token list plus a fixed
                            // recovery action, "reselect_files", so a client can react in code
                            // rather than parse the message text.
                            Category = "TOKEN_EXPIRED",
                            Message = "Your file selection has expired. Please select your files again to continue with the comparison.",
                            Details = new Dictionary<string, object>
                            {
                                ["expired_tokens"] = ex.ExpiredTokens,
                                ["recovery_action"] = "reselect_files",
                                ["user_message"] = "File access has timed out. Please re-select your documents and try again."
                            }
                        }
                    }
                };
                return Content(HttpStatusCode.BadRequest, errorResponse);
            }
            catch (DesktopPasswordException ex)
            {
                // Logged at Info rather than Error. The exception already carries a complete
                // StandardError, which is returned unchanged inside a 400.
                Log.Info($"Password required for comparison: {ex.Message}");
                var errorResponse = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        ex.StandardError
                    }
                };
                return Content(HttpStatusCode.BadRequest, errorResponse);
            }
            catch (Exception ex)
            {
                // Any other failure gives 500 with a fixed generic message; unlike the job
                // endpoints below, the exception text stays in the log and is not sent in the
                // response.
                Log.Error("Error processing compare request", ex);
                var errorResponse = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new StandardError
                        {
                            Category = "UNKNOWN",
                            Message = "An error occurred while processing the comparison request"
                        }
                    }
                };
                return Content(HttpStatusCode.InternalServerError, errorResponse);
            }
        }

        /// <summary>
        /// Gets the status of a comparison job.
        /// </summary>
        /// <param name="jobId">The unique job identifier</param>
        /// <returns>Job status with progress and timeout information</returns>
        [Route("{jobId}/status")]
        [HttpGet]
        public async Task<IHttpActionResult> GetJobStatus(string jobId)
        {
            Log.Debug($"Job status request for: {jobId}");

            try
            {
                // Get comparison job information
                var job = await _queryService.GetRealJobStatus(jobId);
                
                // A null job from the service is reported as 404, not as an error body.
                if (job == null)
                {
                    return NotFound();
                }

                // Timestamps use the "O" round-trip ISO 8601 format, and null optional times stay
                // null. errorCode and errorDetails are always null here; only errorMessage carries
                // failure text.
                return Ok(new
                {
                    jobId = job.JobId,
                    status = job.Status,
                    progressPercentage = job.ProgressPercentage,
                    progressMessage = job.ProgressMessage,
                    progressStep = job.ProgressStep,
                    currentStepEstimateMs = job.CurrentStepEstimateMs,
                    currentStepStartTime = job.CurrentStepStartTime?.ToString("O"),
                    errorMessage = job.ErrorMessage,
                    errorCode = (string)null,
                    errorDetails = (object?)null,
                    createdAt = job.CreatedAt.ToString("O"),
                    completedAt = job.CompletedAt?.ToString("O")
                });
            }
            catch (Exception ex)
            {
                // Unlike Compare, this path appends ex.Message to the text returned to the caller.
                Log.Error($"Error getting job status for {jobId}", ex);
                
                var errorResponse = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new StandardError
                        {
                            Category = "UNKNOWN",
                            Message = "Failed to get job status: " + ex.Message
                        }
                    }
                };
                return Content(HttpStatusCode.InternalServerError, errorResponse);
            }
        }

        /// <summary>
        /// Cancels an in-progress comparison job.
        /// </summary>
        /// <param name="jobId">Job identifier</param>
        /// <returns>Cancellation result</returns>
        [Route("{jobId}/cancel")]
        [HttpPost]
        public async Task<IHttpActionResult> CancelJob(string jobId)
        {
            Log.Debug($"Job cancellation request for: {jobId}");

            try
            {
                // Cancel via IPC named pipe
                var cancelled = await _queryService.CancelJobViaIpc(jobId);
                
                // Any false result from the IPC cancel is reported as 404; the response does not
                // tell an unknown job apart from one that was not cancelled.
                if (cancelled)
                {
                    // The property names here are JobId, Status and Message as written, unlike the
                    // lower-case names used by the Compare and status responses.
                    var result = new 
                    { 
                        JobId = jobId,
                        Status = "cancelled",
                        Message = "Job cancelled successfully"
                    };
                    return Ok(result);
                }

                return NotFound();
            }
            catch (Exception ex)
            {
                Log.Error($"Error cancelling job {jobId}", ex);
                
                var errorResponse = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new StandardError
                        {
                            Category = "UNKNOWN",
                            Message = "Failed to cancel job: " + ex.Message
                        }
                    }
                };
                return Content(HttpStatusCode.InternalServerError, errorResponse);
            }
        }

        /// <summary>
        /// Gets available export options for a comparison job.
        /// </summary>
        /// <param name="jobId">The job identifier</param>
        /// <returns>Available export categories and options</returns>
        [Route("{jobId}/exports")]
        [HttpGet]
        public async Task<IHttpActionResult> GetJobExportOptions(string jobId)
        {
            Log.Info($"GetJobExportOptions called for job: {jobId}");

            try
            {
                Log.Debug($"Calling QueryService.GetJobExportOptions for job: {jobId}");
                var exportOptions = await _queryService.GetJobExportOptions(jobId);
                // Logs the runtime type name of the result, or "null", before the null check below
                // decides between 404 and 200.
                Log.Info($"QueryService returned: {exportOptions?.GetType().Name ?? "null"}");
                
                // A null result from the service means no options for this job, so the reply is
                // 404.
                if (exportOptions == null)
                {
                    Log.Warn($"No export options found for job: {jobId}");
                    return NotFound();
                }

                Log.Info($"Returning export options for job: {jobId}");
                return Ok(exportOptions);
            }
            catch (Exception ex)
            {
                // The exception message goes both into the log and into the 500 response text.
                Log.Error($"Exception in GetJobExportOptions for {jobId}: {ex.Message}", ex);
                
                var errorResponse = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new StandardError
                        {
                            Category = "UNKNOWN",
                            Message = "Failed to get export options: " + ex.Message
                        }
                    }
                };
                return Content(HttpStatusCode.InternalServerError, errorResponse);
            }
        }

        /// <summary>
        /// Gets changes data for a comparison job.
        /// </summary>
        /// <param name="jobId">The job identifier</param>
        /// <returns>Changes data for the comparison</returns>
        [Route("{jobId}/changes")]
        [HttpGet]
        public async Task<IHttpActionResult> GetJobChangesData(string jobId)
        {
            Log.Info($"GetJobChangesData called for job: {jobId}");

            try
            {
                Log.Debug($"Calling QueryService.GetJobChangesData for job: {jobId}");
                var changesData = await _queryService.GetJobChangesData(jobId);
                Log.Info($"QueryService returned: {changesData?.GetType().Name ?? "null"}");
                
                // A null result from the service means no changes for this job, so the reply is
                // 404.
                if (changesData == null)
                {
                    Log.Warn($"No changes data found for job: {jobId}");
                    return NotFound();
                }

                // Parse ChangesJsonContent back into proper JSON object to avoid double-escaping
                try
                {
                    // ChangesJsonContent holds JSON as a string. Deserializing it to an object
                    // lets the response embed it as nested JSON instead of one quoted, escaped
                    // string.
                    var jsonObject = Newtonsoft.Json.JsonConvert.DeserializeObject(changesData.ChangesJsonContent);
                    var response = new
                    {
                        JobId = changesData.JobId,
                        ChangesData = jsonObject,
                        ComparisonType = changesData.ComparisonType
                    };
                    
                    Log.Info($"Returning parsed changes data for job: {jobId}");
                    return Ok(response);
                }
                catch (Newtonsoft.Json.JsonException ex)
                {
                    // Only a JsonException is caught here. The whole changesData object is then
                    // returned as-is with its content still a string, and any other exception
                    // falls to the outer 500 handler.
                    Log.Error($"Failed to parse ChangesJsonContent for job {jobId}: {ex.Message}");
                    // Fallback to original behavior if JSON parsing fails
                    Log.Info($"Returning unparsed changes data for job: {jobId}");
                    return Ok(changesData);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Exception in GetJobChangesData for {jobId}: {ex.Message}", ex);
                
                var errorResponse = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new StandardError
                        {
                            Category = "UNKNOWN",
                            Message = "Failed to get changes data: " + ex.Message
                        }
                    }
                };
                return Content(HttpStatusCode.InternalServerError, errorResponse);
            }
        }

        /// <summary>
        /// Executes export for selected option IDs from a comparison job.
        /// </summary>
        /// <param name="jobId">The job identifier</param>
        /// <param name="request">Multi-export options</param>
        /// <returns>Export execution results</returns>
        [Route("{jobId}/export")]
        [HttpPost]
        public async Task<IHttpActionResult> ExecuteJobExport(string jobId, [FromBody] MultiExportOptions request)
        {
            Log.Debug($"Multi-export execution request for job {jobId}, category: {request?.CategoryId}");
            // These logs run before the null check, so every access to request uses ?. and
            // defaults, such as an empty array for OptionIds.
            Log.Debug($"Request details - CategoryId: '{request?.CategoryId}', OptionIds: [{string.Join(", ", request?.OptionIds ?? new string[0])}], OptionIds.Length: {request?.OptionIds?.Length ?? 0}");

            try
            {
                // A missing body binds to null and gets 400 before any task is registered.
                if (request == null)
                {
                    var errorResponse = new StandardErrorResponse
                    {
                        Errors = new List<StandardError>
                        {
                            new StandardError
                            {
                                Category = "VALIDATION",
                                Message = "Multi-export options are required"
                            }
                        }
                    };
                    return Content(HttpStatusCode.BadRequest, errorResponse);
                }

                // A null or empty CategoryId, or OptionIds that is null or has length zero, is
                // rejected. For example, OptionIds [] gives 400 and the registry is not touched.
                if (string.IsNullOrEmpty(request.CategoryId) || request.OptionIds == null || request.OptionIds.Length == 0)
                {
                    var err = new StandardErrorResponse
                    {
                        Errors = new List<StandardError>
                        {
                            new StandardError
                            {
                                Category = "VALIDATION",
                                Message = "CategoryId and at least one OptionId are required"
                            }
                        }
                    };
                    return Content(HttpStatusCode.BadRequest, err);
                }

                // Register export task in the task registry
                var exportTaskId = Guid.NewGuid().ToString();
                // GetDefaults returns a pair; only the first item, the estimated duration, is used
                // and the second is discarded.
                var (estimatedDuration, _) = TaskTimeouts.GetDefaults(Services.TaskType.Export);
                // Registration happens only after validation succeeds, so each accepted export
                // appears in the registry under a fresh GUID for the length of the call.
                _taskRegistry.RegisterTask(
                    exportTaskId,
                    Services.TaskType.Export,
                    description: $"Exporting {request.OptionIds?.Length ?? 0} files for job {jobId}",
                    estimatedDuration);

                // This inner try/finally unregisters the task on success, on a null result and on
                // an exception. An exception still reaches the outer catch after unregistering and
                // becomes a 500.
                try
                {
                    Log.Debug($"[Export] Starting export task {exportTaskId} for job {jobId}");
                    
                    var exportResult = await _queryService.ExecuteJobMultiExport(jobId, request);

                    // A null export result is reported as 404, and the finally block still
                    // unregisters the task.
                    if (exportResult == null)
                    {
                        Log.Debug($"[Export] Export task {exportTaskId} returned null result");
                        return NotFound();
                    }

                    Log.Debug($"[Export] Export task {exportTaskId} completed successfully");
                    return Ok(exportResult);
                }
                finally
                {
                    // Removes exactly the GUID registered above, so parallel exports for the same
                    // job do not remove each other's entries.
                    _taskRegistry.UnregisterTask(exportTaskId);
                    Log.Debug($"[Export] Export task {exportTaskId} unregistered");
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error executing multi-export for {jobId}", ex);
                
                var errorResponse = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new StandardError
                        {
                            Category = "UNKNOWN",
                            Message = "Failed to execute export: " + ex.Message
                        }
                    }
                };
                return Content(HttpStatusCode.InternalServerError, errorResponse);
            }
        }

        /// <summary>
        /// Opens the comparison result in the Lornetec desktop viewer.
        /// </summary>
        /// <param name="jobId">Job identifier</param>
        /// <returns>Viewer operation result</returns>
        [Route("{jobId}/open-viewer")]
        [HttpPost]
        public async Task<IHttpActionResult> OpenJobInViewer(string jobId)
        {
            Log.Debug($"Open viewer request for job: {jobId}");
            
            // Register viewer opening task in the task registry
            var viewerTaskId = Guid.NewGuid().ToString();
            // As with export, only the estimated duration from the default pair is used.
            var (estimatedDuration, _) = TaskTimeouts.GetDefaults(Services.TaskType.ViewerOpening);
            // Registration happens before the try block and without checking jobId, so an
            // exception from RegisterTask itself is not turned into the 500 response below.
            _taskRegistry.RegisterTask(
                viewerTaskId,
                Services.TaskType.ViewerOpening,
                description: $"Opening viewer for job {jobId}",
                estimatedDuration);

            try
            {
                Log.Debug($"[Viewer] Starting viewer opening task {viewerTaskId} for job {jobId}");
                
                var viewerResult = await _queryService.OpenViewerForJob(jobId);

                // A null viewer result is reported as 404; the finally block still runs.
                if (viewerResult == null)
                {
                    Log.Debug($"[Viewer] Viewer opening task {viewerTaskId} returned null result");
                    return NotFound();
                }

                Log.Debug($"[Viewer] Viewer opening task {viewerTaskId} completed successfully");
                return Ok(viewerResult);
            }
            catch (Exception ex)
            {
                // Exceptions from OpenViewerForJob are logged and returned as 500 with the
                // exception message appended.
                Log.Error($"Error opening viewer for {jobId}", ex);
                
                var errorResponse = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new StandardError
                        {
                            Category = "UNKNOWN",
                            Message = "Failed to open viewer: " + ex.Message
                        }
                    }
                };
                return Content(HttpStatusCode.InternalServerError, errorResponse);
            }
            finally
            {
                // The finally block runs after the return value has been chosen, including the 500
                // built in the catch block, so the viewer task is removed on every path once it
                // has been registered.
                _taskRegistry.UnregisterTask(viewerTaskId);
                Log.Debug($"[Viewer] Viewer opening task {viewerTaskId} unregistered");
            }
        }
    }
}
