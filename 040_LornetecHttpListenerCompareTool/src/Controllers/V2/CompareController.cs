/*
 * Exposes the v2 compare HTTP API: starting a comparison, then checking status, cancelling,
 * listing and running exports, opening the viewer and fetching change data for a job by its ID.
 * Every action forwards to one QueryService, which the constructor builds from the injected pipe
 * name provider, file token service and task registry. Actions turn service results into
 * snake_case JSON bodies, answer a missing job result with 404, and map exceptions to a
 * StandardErrorResponse with a category and a 400 or 500 status. The export and viewer actions
 * also register a tracking task in the shared LongRunningTaskRegistry for the length of the call
 * and unregister it in a finally block.
 */
using Microsoft.AspNetCore.Mvc;
using log4net;
using Lornetec.HttpListener.CompareTool.Services;
using Lornetec.HttpListener.CompareTool.Services.V2;
using Lornetec.HttpListener.CompareTool.Models;
using Lornetec.HttpListener.CompareTool.Exceptions;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.HttpListener.CompareTool.Configuration;
using CompareRequest = Lornetec.HttpListener.CompareTool.Services.V2.CompareRequest;

namespace Lornetec.HttpListener.CompareTool.Controllers.V2;

/// <summary>
/// Universal compare endpoint supporting both token-based and filepath-based comparisons
/// </summary>
[ApiController]
[Route("v2/compare")]
public class CompareController : ControllerBase
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(CompareController));
    /// <summary>
    /// Built in the constructor rather than injected; every endpoint below goes through this
    /// instance.
    /// </summary>
    private readonly QueryService _queryService;
    /// <summary>
    /// Same registry instance passed into the QueryService; the controller itself uses it only to
    /// register and unregister export and viewer tracking tasks.
    /// </summary>
    private readonly LongRunningTaskRegistry _taskRegistry;

    public CompareController(
        IPipeNameProvider pipeNameProvider,
        IFileTokenService fileTokenService,
        LongRunningTaskRegistry taskRegistry)
    {
        // A new QueryService is created for each controller instance. ASP.NET Core creates
        // controllers per request by default, so it is not shared across requests.
        _queryService = new QueryService(pipeNameProvider, fileTokenService, taskRegistry);
        _taskRegistry = taskRegistry;
    }

    /// <summary>
    /// Universal compare endpoint - handles both token-based and filepath-based comparisons
    /// </summary>
    /// <param name="request">Compare request containing tokens or filepaths</param>
    /// <returns>Compare result with comparison ID and status</returns>
    [HttpPost("")]
    public async Task<IActionResult> Compare([FromBody] CompareRequest request)
    {
        Log.Debug("Universal compare request received");
        // Logged before the null check through PayloadForLog, so passwords and document links in
        // the body are masked before log4net sees them.
        Log.Debug("Request payload: " + PayloadForLog(request));

        try
        {
            // A null body never reaches the service; it is rejected with a 400 VALIDATION error.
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
                return StatusCode(400, errorResponse);
            }

            var result = await _queryService.ProcessComparison(request);

            // indexed is true only for status "success", and error repeats the message only for
            // status "error". For example, status "error" with message "x" gives indexed false,
            // message "x" and error "x"; any other status leaves error null. A null message
            // becomes an empty string in message.
            var response = new
            {
                comparison_id = result.ComparisonId,
                status = result.Status,
                indexed = result.Status == "success",
                message = result.Message ?? "",
                error = result.Status == "error" ? result.Message : null
            };

            Log.Debug($"Compare request processed: {result.Status}");
            return Ok(response);
        }
        catch (ArgumentException ex)
        {
            // Catch order matters: the specific handlers come first and the final Exception
            // handler takes the rest. An ArgumentException is treated as a client error, and its
            // message goes back to the caller unchanged.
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
            return StatusCode(400, errorResponse);
        }
        catch (TokenExpiredException ex)
        {
            // Expired file tokens get their own TOKEN_EXPIRED category, still with status 400.
            // Details lists the expired tokens and a recovery action the client can act on.
            Log.Error("Token expiration error in compare request", ex);
            
            // Return a structured error response for expired tokens
            var errorResponse = new StandardErrorResponse
            {
                Errors = new List<StandardError>
                {
                    new StandardError
                    {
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
            return StatusCode(400, errorResponse);
        }
        catch (DesktopStructuredErrorException ex)
        {
            // User-correctable rejection surfaced by the desktop. Return the
            // ready-made StandardError verbatim.
            Log.Info($"Desktop declined comparison ({ex.GetType().Name}): {ex.Message}");
            // The exception already carries a complete StandardError, which is returned unchanged
            // as the only error.
            var errorResponse = new StandardErrorResponse
            {
                Errors = new List<StandardError> { ex.StandardError }
            };
            return StatusCode(400, errorResponse);
        }
        catch (Exception ex)
        {
            // Any other failure becomes a 500 with a fixed message. The exception text is only
            // logged here, while the job endpoints below include it in their 500 messages.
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
            return StatusCode(500, errorResponse);
        }
    }

    /// <summary>
    /// Generate a log-safe JSON rendering of a compare request.
    /// </summary>
    /// <remarks>
    /// <para>Two layers of masking:</para>
    /// <list type="number">
    /// <item>Strip passwords outright.</item>
    /// <item>Run the serialized JSON through <see cref="LinkRedaction.ForLog"/>
    ///       so document links are redacted before log4net sees them.</item>
    /// </list>
    /// </remarks>
    public static string PayloadForLog(CompareRequest request)
    {
        // Serializing and then deserializing yields a separate copy. The password fields are
        // overwritten on that copy, so the caller's request keeps its real passwords for the
        // comparison that follows.
        string jsonString = JsonConfiguration.Serialize(request);
        var redactedRequest = JsonConfiguration.Deserialize<CompareRequest>(jsonString);
        if (redactedRequest != null)
        {
            redactedRequest.OlderPassword = RedactPassword(redactedRequest.OlderPassword);
            redactedRequest.NewerPassword = RedactPassword(redactedRequest.NewerPassword);
            jsonString = JsonConfiguration.Serialize(redactedRequest);
        }
        // Link redaction runs over the final JSON text, whichever branch produced it.
        return Lornetec.Utilities.NetStandard.Text.LinkRedaction.ForLog(jsonString);
    }

    /// <summary>
    /// Null and empty values stay as they are, so the log still shows whether a password was
    /// supplied; "secret" becomes "REDACTED".
    /// </summary>
    private static string? RedactPassword(string? password) =>
        string.IsNullOrEmpty(password) ? password : "REDACTED";

    /// <summary>
    /// Cancel a running comparison job via IPC
    /// </summary>
    /// <param name="jobId">The job ID to cancel</param>
    /// <returns>Cancellation result</returns>
    [HttpPost("{jobId}/cancel")]
    public async Task<IActionResult> CancelJob(string jobId)
    {
        Log.Debug($"Job cancellation request for: {jobId}");

        try
        {
            // Cancel the job using IPC to the desktop application
            bool cancelled = await _queryService.CancelJobViaIpc(jobId);

            // A false result is answered with 404 and no body. The 200 body is fixed text apart
            // from the echoed job ID.
            if (!cancelled)
            {
                return NotFound();
            }

            var cancelResult = new
            {
                job_id = jobId,
                status = "cancelled",
                message = "Job cancelled successfully"
            };

            return Ok(cancelResult);
        }
        catch (Exception ex)
        {
            // Unlike the compare endpoint, the exception text is included in the 500 message here.
            Log.Error($"Error cancelling job {jobId}", ex);
            var errorResponse = new StandardErrorResponse
            {
                Errors = new List<StandardError>
                {
                    new StandardError
                    {
                        Category = "UNKNOWN",
                        Message = $"Failed to cancel job: {ex.Message}"
                    }
                }
            };
            return StatusCode(500, errorResponse);
        }
    }

    /// <summary>
    /// Get job status by ID
    /// </summary>
    /// <param name="jobId">The job ID to check</param>
    /// <returns>Job status information</returns>
    [HttpGet("{jobId}/status")]
    public async Task<IActionResult> GetJobStatus(string jobId)
    {
        Log.Debug($"Job status request for: {jobId}");

        try
        {
            // Use the new IPC-based method to get real job status
            var jobInfo = await _queryService.GetRealJobStatus(jobId);

            // A null job from the service means the ID is unknown, and the answer is 404.
            if (jobInfo == null)
            {
                return NotFound();
            }

            // Return structured status response with progress
            var statusResult = new
            {
                job_id = jobInfo.JobId,
                status = jobInfo.Status,
                progress_percentage = jobInfo.ProgressPercentage,
                progress_message = jobInfo.ProgressMessage,
                progress_step = jobInfo.ProgressStep,
                current_step_estimate_ms = jobInfo.CurrentStepEstimateMs,
                current_step_start_time = jobInfo.CurrentStepStartTime?.ToString("O"),
                error_message = jobInfo.ErrorMessage,
                error_code = (string?)null,
                result = (object?)null,  // Not used for job status
                created_at = jobInfo.CreatedAt.ToString("O"),
                completed_at = jobInfo.CompletedAt?.ToString("O")
            };

            // Timestamps use the "O" round-trip format, which is ISO 8601 with fractional seconds
            // and offset. Unset optional times render as null, and error_code and result are
            // always null.
            return Ok(statusResult);
        }
        catch (Exception ex)
        {
            Log.Error($"Error getting job status for {jobId}", ex);
            var errorResponse = new StandardErrorResponse
            {
                Errors = new List<StandardError>
                {
                    new StandardError
                    {
                        Category = "UNKNOWN",
                        Message = $"Failed to get job status: {ex.Message}"
                    }
                }
            };
            return StatusCode(500, errorResponse);
        }
    }

    /// <summary>
    /// Get available export options for a comparison job (all categories and their options)
    /// </summary>
    /// <param name="jobId">The job ID to get export options for</param>
    /// <returns>Export options for all categories</returns>
    [HttpGet("{jobId}/exports")]
    public async Task<IActionResult> GetJobExportOptions(string jobId)
    {
        Log.Info($"GetJobExportOptions called for job: {jobId}");

        try
        {
            // Call QueryService to get export options via IPC
            Log.Debug($"Calling QueryService.GetJobExportOptions for job: {jobId}");
            // Export options come through the service; a null result is logged as a warning and
            // answered with 404.
            var result = await _queryService.GetJobExportOptions(jobId);

            Log.Info($"QueryService returned: {(result == null ? "null" : result.GetType().Name)}");

            if (result == null)
            {
                Log.Warn($"No export options found for job: {jobId}");
                return NotFound();
            }

            // Ensure ComparisonType is set
            if (string.IsNullOrEmpty(result.ComparisonType))
            {
                // A missing comparison type defaults to "side-by-side" before serialization, so
                // the field is never empty in the response.
                result.ComparisonType = "side-by-side";
            }

            // Serialize with SnakeCase naming
            var jsonToken = Newtonsoft.Json.Linq.JObject.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(result, new Newtonsoft.Json.JsonSerializerSettings 
            { 
                ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver 
                { 
                    NamingStrategy = new Newtonsoft.Json.Serialization.SnakeCaseNamingStrategy() 
                },
                NullValueHandling = Newtonsoft.Json.NullValueHandling.Include
            }));

            // Normalize export category null-safety: ensure id, label, and each
            // output.id / output.label are always present so clients don't need to special-case nulls
            NormalizeExportCategories(jsonToken);

            // The result is serialized with Newtonsoft using snake_case names and explicit nulls,
            // then parsed into a JObject so NormalizeExportCategories can patch it in place. A
            // root that is not a JSON object makes the parse throw, which ends in the 500 handler.
            Log.Info($"Returning export options for job: {jobId}");
            // Returned as raw content, so the snake_case text with nulls included is sent as built
            // instead of being re-serialized by the MVC output formatter.
            return Content(jsonToken.ToString(), "application/json");
        }
        catch (Exception ex)
        {
            Log.Error($"Exception in GetJobExportOptions for {jobId}: {ex.Message}", ex);
            var errorResponse = new StandardErrorResponse
            {
                Errors = new List<StandardError>
                {
                    new StandardError
                    {
                        Category = "UNKNOWN",
                        Message = $"Failed to get export options: {ex.Message}"
                    }
                }
            };
            return StatusCode(500, errorResponse);
        }
    }

    /// <summary>
    /// Normalizes export_categories JSON so that id, label, and each output.id / output.label
    /// are always present as at least empty strings, guaranteeing null-safety for clients.
    /// </summary>
    private static void NormalizeExportCategories(Newtonsoft.Json.Linq.JObject jsonToken)
    {
        // There is nothing to normalize when export_categories is missing or is not an array.
        if (!(jsonToken["export_categories"] is Newtonsoft.Json.Linq.JArray categories)) return;

        foreach (var catToken in categories)
        {
            // Entries that are not objects are left untouched.
            if (!(catToken is Newtonsoft.Json.Linq.JObject category)) continue;

            // A missing key and an explicit JSON null are both replaced with an empty string;
            // other values, including non-string ones, are kept. Example:
            // {"id":null,"outputs":[{"label":"PDF"}]} ends with id "", label "" and the output
            // gaining id "".
            var id = category["id"];
            if (id == null || id.Type == Newtonsoft.Json.Linq.JTokenType.Null)
                category["id"] = "";

            var label = category["label"];
            if (label == null || label.Type == Newtonsoft.Json.Linq.JTokenType.Null)
                category["label"] = "";

            // Without an outputs array, the category keeps its patched id and label and the loop
            // moves to the next category.
            if (!(category["outputs"] is Newtonsoft.Json.Linq.JArray outputs)) continue;

            foreach (var outputToken in outputs)
            {
                if (!(outputToken is Newtonsoft.Json.Linq.JObject output)) continue;

                // Each output object gets the same rule for its id and label.
                var outputId = output["id"];
                if (outputId == null || outputId.Type == Newtonsoft.Json.Linq.JTokenType.Null)
                    output["id"] = "";

                var outputLabel = output["label"];
                if (outputLabel == null || outputLabel.Type == Newtonsoft.Json.Linq.JTokenType.Null)
                    output["label"] = "";
            }
        }
    }

    /// <summary>
    /// Executes an export of the selected options for a comparison job
    /// </summary>
    /// <param name="jobId">The job ID to export</param>
    /// <param name="request">The export category and options selected by the user</param>
    /// <returns>Export results</returns>
    [HttpPost("{jobId}/export")]
    public async Task<IActionResult> ExecuteJobExport(string jobId, [FromBody] MultiExportOptions request)
    {
        // The body may be null at this point, so both log lines use null-conditional access and an
        // empty-array fallback.
        Log.Debug($"Multi-export execution request for job {jobId}, category: {request?.CategoryId}");
        Log.Debug($"Request details - CategoryId: '{request?.CategoryId}', OptionIds: [{string.Join(", ", request?.OptionIds ?? Array.Empty<string>())}], OptionIds.Length: {request?.OptionIds?.Length ?? 0}");

        try
        {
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
                return StatusCode(400, errorResponse);
            }

            // Both a category and at least one option are required. For example, OptionIds [] or a
            // null CategoryId gets a 400 before any task is registered, so no unregistration is
            // needed. The warning records Content-Length and User-Agent to help trace rejected
            // bodies.
            if (string.IsNullOrEmpty(request.CategoryId) || request.OptionIds == null || request.OptionIds.Length == 0)
            {
                // Log the actual values that caused validation failure
                Log.Warn($"Rejected export for job {jobId}: CategoryId '{request.CategoryId}', OptionIds [{string.Join(", ", request.OptionIds ?? Array.Empty<string>())}], " +
                         $"Content-Length {Request.ContentLength}, User-Agent '{Request.Headers.UserAgent}'");
                var errorResponse = new StandardErrorResponse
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
                return StatusCode(400, errorResponse);
            }

            // Register task for tracking
            var exportTaskId = Guid.NewGuid().ToString();
            // Only the normal timeout from the Export defaults is used; the second tuple element
            // is discarded.
            var (exportNormalTimeout, _) = TaskTimeouts.GetDefaults(TaskType.Export);
            // Each call registers under a new GUID, so concurrent exports of the same job get
            // separate registry entries.
            _taskRegistry.RegisterTask(exportTaskId, TaskType.Export, 
                $"Exporting {request.OptionIds?.Length ?? 0} files for job {jobId}", 
                exportNormalTimeout);

            // The inner finally unregisters the task on every exit from here: success, 404 on a
            // null result, or an exception. An exception still reaches the outer 500 handler after
            // the finally has run.
            try
            {
                // Call QueryService to execute the multi-export
                Log.Debug($"[Export] Starting export task {exportTaskId} for job {jobId}");
                var result = await _queryService.ExecuteJobMultiExport(jobId, request);

                if (result == null)
                {
                    Log.Debug($"[Export] Export task {exportTaskId} returned null result");
                    return NotFound();
                }

                Log.Debug($"[Export] Export task {exportTaskId} completed successfully");
                return Ok(result);
            }
            finally
            {
                _taskRegistry.UnregisterTask(exportTaskId);
                Log.Debug($"[Export] Export task {exportTaskId} unregistered");
            }
        }
        catch (Exception ex)
        {
            // Receives failures from registration and from the export call; the exception text is
            // returned in the message.
            Log.Error($"Error executing multi-export for {jobId}", ex);
            var errorResponse = new StandardErrorResponse
            {
                Errors = new List<StandardError>
                {
                    new StandardError
                    {
                        Category = "UNKNOWN",
                        Message = $"Failed to execute export: {ex.Message}"
                    }
                }
            };
            return StatusCode(500, errorResponse);
        }
    }

    /// <summary>
    /// Open a comparison result in the desktop viewer
    /// </summary>
    /// <param name="jobId">The job ID to open in viewer</param>
    /// <returns>Viewer opening result</returns>
    [HttpPost("{jobId}/open-viewer")]
    public async Task<IActionResult> OpenJobInViewer(string jobId)
    {
        Log.Debug($"Open viewer request for job: {jobId}");

        // Register task for tracking
        var viewerTaskId = Guid.NewGuid().ToString();
        // Registration sits outside the try, so an exception from it escapes this action's
        // handlers. The finally below only runs once a task has been registered.
        var (viewerNormalTimeout, _) = TaskTimeouts.GetDefaults(TaskType.ViewerOpening);
        _taskRegistry.RegisterTask(viewerTaskId, TaskType.ViewerOpening, 
            $"Opening viewer for job {jobId}", 
            viewerNormalTimeout);

        try
        {
            // Call QueryService to open viewer for the completed comparison job
            Log.Debug($"[Viewer] Starting viewer opening task {viewerTaskId} for job {jobId}");
            var result = await _queryService.OpenViewerForJob(jobId);

            // A null result from the service becomes 404, and the finally still unregisters the
            // task.
            if (result == null)
            {
                Log.Debug($"[Viewer] Viewer opening task {viewerTaskId} returned null result");
                return NotFound();
            }

            Log.Debug($"[Viewer] Viewer opening task {viewerTaskId} completed successfully");
            return Ok(result);
        }
        catch (Exception ex)
        {
            Log.Error($"Error opening viewer for {jobId}", ex);
            var errorResponse = new StandardErrorResponse
            {
                Errors = new List<StandardError>
                {
                    new StandardError
                    {
                        Category = "UNKNOWN",
                        Message = $"Failed to open viewer: {ex.Message}"
                    }
                }
            };
            return StatusCode(500, errorResponse);
        }
        finally
        {
            // Runs after the 200, 404 or 500 result has been built, so the task stays registered
            // for the whole desktop call.
            _taskRegistry.UnregisterTask(viewerTaskId);
            Log.Debug($"[Viewer] Viewer opening task {viewerTaskId} unregistered");
        }
    }

    /// <summary>
    /// Get changes data for summary display
    /// </summary>
    /// <param name="jobId">The job ID to get changes data for</param>
    /// <returns>Changes data with comparison statistics and metadata</returns>
    [HttpGet("{jobId}/changes")]
    public async Task<IActionResult> GetJobChangesData(string jobId)
    {
        Log.Info($"GetJobChangesData called for job: {jobId}");

        try
        {
            // Get changes data from the QueryService
            Log.Debug($"Calling QueryService.GetJobChangesData for job: {jobId}");
            var result = await _queryService.GetJobChangesData(jobId);

            Log.Info($"QueryService returned: {(result == null ? "null" : result.GetType().Name)}");

            // A null result means the job has no changes data, and the answer is 404.
            if (result == null)
            {
                Log.Warn($"No changes data found for job: {jobId}");
                return NotFound();
            }

            try
            {
                // The stored changes are JSON text. Parsing them into a JsonNode embeds them in
                // the response as nested JSON rather than as an escaped string.
                var parsedChanges = System.Text.Json.Nodes.JsonNode.Parse(result.ChangesJsonContent);
                // Defaults to "side-by-side" as in the export options response; only the response
                // object carries the default, and the result is not modified.
                var comparisonType = result.ComparisonType ?? "side-by-side";
                var responseObject = new
                {
                    job_id = result.JobId,
                    changes = parsedChanges,
                    comparison_type = comparisonType,
                    data_format = result.DataFormat
                };

                Log.Info($"Returning parsed changes data for job: {jobId}");
                return Ok(responseObject);
            }
            catch (System.Text.Json.JsonException jsonEx)
            {
                // On malformed JSON the whole result object is returned instead, still holding the
                // raw text, with its comparison type defaulted in place. Only JsonException is
                // handled here; other exceptions reach the outer 500 handler.
                Log.Error($"Failed to parse ChangesJsonContent for job {jobId}: {jsonEx.Message}");
                Log.Info($"Returning unparsed changes data for job: {jobId}");
                if (string.IsNullOrEmpty(result.ComparisonType))
                {
                    result.ComparisonType = "side-by-side";
                }
                return Ok(result);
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
                        Message = $"Failed to get changes data: {ex.Message}"
                    }
                }
            };
            return StatusCode(500, errorResponse);
        }
    }
}
