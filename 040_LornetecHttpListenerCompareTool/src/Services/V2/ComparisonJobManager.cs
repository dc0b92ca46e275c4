using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.Utilities.NetStandard.Json;
using log4net;
using System.Reflection;

namespace Lornetec.HttpListener.CompareTool.Services.V2
{
    /// <summary>
    /// Service for managing async comparison jobs
    /// Jobs are stored in-memory and shared across all requests
    /// </summary>
    public class ComparisonJobManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Lornetec.CompareTool.Ipc.NamedPipe.IPipeNameProvider _pipeNameProvider;

        private readonly Lornetec.CompareTool.Ipc.NamedPipe.NamedPipeClient _ipcClient;

        /// <summary>
        /// This store is static, so every ComparisonJobManager instance sees the same jobs.
        /// Dictionary is not thread-safe, so every read and write must hold JobsLock.
        /// </summary>
        private static readonly Dictionary<string, ComparisonJobInfo> Jobs = new Dictionary<string, ComparisonJobInfo>();
        
        private static readonly object JobsLock = new object();

        public ComparisonJobManager(IPipeNameProvider pipeNameProvider, NamedPipeClient ipcClient)
        {
            _pipeNameProvider = pipeNameProvider;
            _ipcClient = ipcClient;
        }

        /// <summary>
        /// Remove comparison jobs that haven't been accessed in the last 72 hours
        /// </summary>
        internal static int CleanupStaleComparisonJobs()
        {
            // Jobs whose LastAccessedAt is earlier than 72 hours before now count as stale.
            var cutoff = DateTime.UtcNow.AddHours(-72);
            var removedCount = 0;
            
            lock (JobsLock)
            {
                // First check if we're over capacity and need to remove oldest entries
                if (Jobs.Count >= 500)
                {
                    // At the 500-entry threshold this trims down to 375 rather than to 499, so the
                    // next few registrations don't trigger another trim at once. For example, 500
                    // jobs gives 125 removed and 520 jobs gives 145 removed.
                    var toRemove = Jobs.Count - 375; // Remove oldest entries until we're at 75% capacity (375 out of 500)
                    // The keys are copied into a list before any removal, because removing from a
                    // Dictionary while enumerating it throws.
                    var oldestKeys = Jobs
                        .OrderBy(kvp => kvp.Value.LastAccessedAt)
                        .Take(toRemove)
                        .Select(kvp => kvp.Key)
                        .ToList();
                        
                    foreach (var key in oldestKeys)
                    {
                        Jobs.Remove(key);
                        removedCount++;
                    }
                    // toRemove equals the number actually removed, because the selected keys are
                    // distinct and were all present.
                    Log.Warn($"Comparison jobs at capacity ({500}), removed {toRemove} least recently accessed entries");
                }
                
                // Then remove jobs based on last accessed time
                var staleKeys = Jobs
                    .Where(kvp => kvp.Value.LastAccessedAt < cutoff)
                    .Select(kvp => kvp.Key)
                    .ToList();

                // This stale pass runs after the capacity trim, so one call can remove entries for
                // both reasons.
                foreach (var key in staleKeys)
                {
                    Jobs.Remove(key);
                    removedCount++;
                }
            }

            // The count covers both the capacity trim and the stale removal.
            return removedCount;
        }

        /// <summary>
        /// Register a new comparison job
        /// </summary>
        internal static void RegisterJob(ComparisonJobInfo jobInfo)
        {
            lock (JobsLock)
            {
                // The indexer replaces any existing job with the same id instead of throwing on a
                // duplicate.
                Jobs[jobInfo.JobId] = jobInfo;
            }
        }

        /// <summary>
        /// Update job status and progress
        /// </summary>
        internal static void UpdateJobStatus(string jobId, string status, int? progressPercentage = null, string progressMessage = null, string progressStep = null, string errorMessage = null, DateTime? completedAt = null)
        {
            lock (JobsLock)
            {
                // An unknown jobId is silently ignored.
                if (Jobs.TryGetValue(jobId, out var jobInfo))
                {
                    // Status is always overwritten. Every other field changes only when a non-null
                    // value is passed, so this method can never clear a field back to null.
                    jobInfo.Status = status;
                    if (progressPercentage.HasValue) jobInfo.ProgressPercentage = progressPercentage.Value;
                    if (progressMessage != null) jobInfo.ProgressMessage = progressMessage;
                    if (progressStep != null) jobInfo.ProgressStep = progressStep;
                    if (errorMessage != null) jobInfo.ErrorMessage = errorMessage;
                    if (completedAt.HasValue) jobInfo.CompletedAt = completedAt.Value;
                    
                    // LastAccessedAt is intentionally not updated here - only when status check API is called
                    
                }
            }
        }

        /// <summary>
        /// Get job status by ID, enforcing user ownership
        /// </summary>
        public ComparisonJobInfo GetJobStatus(string jobId)
        {
            // The username is read before taking the lock, so the lock is held only for the
            // dictionary lookup.
            var username = _pipeNameProvider.Username;
            lock (JobsLock)
            {
                if (Jobs.TryGetValue(jobId, out var jobInfo))
                {
                    // Check ownership: only return job if it belongs to the requesting user
                    if (username != null && !string.Equals(jobInfo.Username, username, StringComparison.OrdinalIgnoreCase))
                    {
                        // Returning null here makes another user's job look the same as a job that
                        // does not exist.
                        return null; // Treat as not found - don't reveal job exists for another user
                    }

                    // Update last accessed time when status is checked
                    jobInfo.LastAccessedAt = DateTime.UtcNow;
                    // This is the shared stored object, not a copy. Fields read after the lock is
                    // released can change under a concurrent UpdateJobStatus.
                    return jobInfo;
                }
                return null;
            }
        }

        /// <summary>
        /// Get actual job status from desktop application for live progress updates
        /// </summary>
        public async Task<ComparisonJobInfo> GetRealJobStatus(string jobId)
        {
            try
            {
                Log.Debug($"Getting job status for: {jobId}");

                var message = "QUERY:" + JsonSerializer.Serialize(new bm<string, string>("GetJobStatusQuery", jobId));
                Log.Debug($"Sending IPC query: {message}");
                // PushMessage is synchronous, so it runs on the thread pool to keep the awaiting
                // caller from blocking.
                var response = await Task.Run(() => _ipcClient.PushMessage(message));

                Log.Debug($"Desktop IPC response: {response}");

                // Any response without the ordinal CONTENT: prefix falls through to the null
                // return below.
                if (response.StartsWith("CONTENT:", StringComparison.Ordinal))
                {
                    var jsonContent = QueryService.ExtractJsonFromResponse(response);
                    Log.Debug($"Extracted JSON content: {jsonContent}");

                    if (string.IsNullOrWhiteSpace(jsonContent))
                    {
                        Log.Warn($"Empty JSON content from desktop response for job {jobId}");
                        return null;
                    }

                    // Parse the status from desktop response
                    var statusData = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, System.Text.Json.JsonElement>>(jsonContent, SnakeCaseJsonOptions.Ipc);
                    if (statusData == null)
                    {
                        Log.Warn($"Failed to deserialize JSON content for job {jobId}: {jsonContent}");
                        return null;
                    }

                    Log.Debug($"Successfully deserialized status data with {statusData.Count} properties");

                    // Parse ETA fields before constructing result
                    int? currentStepEstimateMs = null;
                    // ToString plus int.TryParse accepts both a JSON number and a numeric string.
                    // A fractional or out-of-range value leaves the estimate null.
                    if (statusData.TryGetValue("CurrentStepEstimateMs", out var estimateElement) &&
                        estimateElement.ValueKind != System.Text.Json.JsonValueKind.Null &&
                        estimateElement.ValueKind != System.Text.Json.JsonValueKind.Undefined)
                    {
                        if (int.TryParse(estimateElement.ToString(), out var estimateVal))
                        {
                            currentStepEstimateMs = estimateVal;
                        }
                    }

                    DateTime? currentStepStartTime = null;
                    if (statusData.TryGetValue("CurrentStepStartTime", out var startTimeElement) &&
                        startTimeElement.ValueKind != System.Text.Json.JsonValueKind.Null &&
                        startTimeElement.ValueKind != System.Text.Json.JsonValueKind.Undefined)
                    {
                        // GetString throws when the element is not a JSON string. The outer catch
                        // then makes the whole call return null.
                        var startTimeStr = startTimeElement.GetString();
                        if (!string.IsNullOrEmpty(startTimeStr) &&
                            DateTime.TryParse(startTimeStr, out var parsedStartTime))
                        {
                            currentStepStartTime = parsedStartTime;
                        }
                    }

                    // A JobId key that is present but null yields an empty string. The requested
                    // id is used only when the key is absent. Dictionary keys are matched exactly
                    // as they appear in the JSON, case-sensitively.
                    var resultJob = new ComparisonJobInfo
                    {
                        JobId = statusData.TryGetValue("JobId", out var jobIdElement) ? jobIdElement.GetString() ?? "" : jobId,
                        Status = statusData.TryGetValue("Status", out var statusElement) ? statusElement.GetString() ?? "unknown" : "unknown",
                        ProgressPercentage = statusData.TryGetValue("ProgressPercentage", out var progElement) &&
                                           progElement.ValueKind != System.Text.Json.JsonValueKind.Null &&
                                           progElement.ValueKind != System.Text.Json.JsonValueKind.Undefined &&
                                           int.TryParse(progElement.ToString(), out var prog) ? prog : 0,
                        ProgressMessage = statusData.TryGetValue("ProgressMessage", out var msgElement) ? msgElement.GetString() : null,
                        ProgressStep = statusData.TryGetValue("CurrentStep", out var stepElement) ? stepElement.GetString() : null,
                        CurrentStepEstimateMs = currentStepEstimateMs,
                        CurrentStepStartTime = currentStepStartTime,
                        ErrorMessage = statusData.TryGetValue("ErrorMessage", out var errorElement) ? errorElement.GetString() : null
                    };

                    return resultJob;
                }

                return null;
            }
            catch (Exception ex)
            {
                // Exceptions and unexpected responses both come back as null, so callers cannot
                // tell a failure from a missing job.
                Log.Error($"Error getting real job status for {jobId}: {ex.Message}", ex);
                return null;
            }
        }

        /// <summary>
        /// Cancel job via IPC to desktop application
        /// </summary>
        public async Task<bool> CancelJobViaIpc(string jobId)
        {
            try
            {
                var message = "QUERY:" + JsonSerializer.Serialize(new bm<string, string>("CancelJobQuery", jobId));
                var response = await Task.Run(() => _ipcClient.PushMessage(message));

                // Success needs both the CONTENT: prefix and the lowercase text "cancelled"
                // anywhere in the response. This call leaves the local Jobs entry unchanged;
                // CancelJob handles that.
                return response.StartsWith("CONTENT:", StringComparison.Ordinal) && response.Contains("cancelled");
            }
            catch (Exception ex)
            {
                Log.Error($"Error cancelling job {jobId} via IPC: {ex.Message}", ex);
                return false;
            }
        }

        /// <summary>
        /// Cancel a running job by updating its status
        /// </summary>
        public bool CancelJob(string jobId)
        {
            var username = _pipeNameProvider.Username;
            lock (JobsLock)
            {
                if (Jobs.TryGetValue(jobId, out var jobInfo))
                {
                    // Check ownership: only cancel job if it belongs to the requesting user
                    if (username != null && !string.Equals(jobInfo.Username, username, StringComparison.OrdinalIgnoreCase))
                    {
                        // Returning false hides whether the job exists for another user.
                        return false; // Treat as not found - don't reveal job exists for another user
                    }

                    // Only a job in "processing" can be cancelled. Any other status returns false,
                    // the same as a missing or foreign job.
                    if (jobInfo.Status == "processing")
                    {
                        jobInfo.Status = "cancelled";
                        // CompletedAt records the cancellation time, not the time the work would
                        // have ended.
                        jobInfo.CompletedAt = DateTime.UtcNow;
                        jobInfo.ProgressMessage = "Comparison cancelled by user";
                        
                        // LastAccessedAt is intentionally not updated here - only when status check API is called
                        
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Get export options for a completed comparison job via IPC
        /// </summary>
        public async Task<JobExportOptionsResult> GetJobExportOptions(string jobId)
        {
            try
            {
                Log.Info($"GetJobExportOptions called for jobId: {jobId}");
                
                var message = "QUERY:" + JsonSerializer.Serialize(new bm<string, string>("GetJobExportOptionsQuery", jobId));
                Log.Debug($"Sending IPC query: {message}");
                var response = await Task.Run(() => _ipcClient.PushMessage(message));

                // A null response throws here. The catch turns that into a null result.
                Log.Debug($"Received IPC response length: {response.Length}");
                if (response.StartsWith("CONTENT:", StringComparison.Ordinal))
                {
                    var jsonContent = QueryService.ExtractJsonFromResponse(response);
                    Log.Debug($"Extracted JSON content length: {jsonContent.Length}");
                    // Unlike the other IPC readers, this uses Newtonsoft.Json with default
                    // settings, so SnakeCaseJsonOptions.Ipc does not apply to this result.
                    var result = Newtonsoft.Json.JsonConvert.DeserializeObject<JobExportOptionsResult>(jsonContent);
                    Log.Info($"Successfully deserialized export options for job {jobId}");
                    return result;
                }

                // The full response text is written to the log at Warn level.
                Log.Warn($"Response does not start with CONTENT: - returning null. Response: {response}");
                return null;
            }
            catch (Exception ex)
            {
                Log.Error($"Error getting job export options for {jobId}: {ex.Message}", ex);
                return null;
            }
        }

        /// <summary>
        /// Get changes data for a completed comparison job via IPC
        /// </summary>
        public async Task<JobChangesDataResult> GetJobChangesData(string jobId)
        {
            try
            {
                Log.Info($"GetJobChangesData called for jobId: {jobId}");
                
                var message = "QUERY:" + JsonSerializer.Serialize(new bm<string, string>("GetJobChangesDataQuery", jobId));
                Log.Debug($"Sending IPC query: {message}");
                var response = await Task.Run(() => _ipcClient.PushMessage(message));

                Log.Debug($"Received IPC response length: {response.Length}");
                if (response.StartsWith("CONTENT:", StringComparison.Ordinal))
                {
                    var jsonContent = QueryService.ExtractJsonFromResponse(response);
                    Log.Debug($"Extracted JSON content length: {jsonContent.Length}");
                    var result = System.Text.Json.JsonSerializer.Deserialize<JobChangesDataResult>(jsonContent, SnakeCaseJsonOptions.Ipc);
                    Log.Info($"Successfully deserialized changes data for job {jobId}");
                    return result;
                }

                Log.Warn($"Response does not start with CONTENT: - returning null. Response: {response}");
                return null;
            }
            catch (Exception ex)
            {
                Log.Error($"Error getting job changes data for {jobId}: {ex.Message}", ex);
                return null;
            }
        }

        /// <summary>
        /// Execute multi-export via IPC after job completion
        /// </summary>
        public async Task<JobMultiExportResult> ExecuteJobMultiExport(string jobId, Lornetec.HttpListener.CompareTool.Controllers.V2.MultiExportOptions options)
        {
            try
            {
                Log.Info($"ExecuteJobMultiExport called for jobId: {jobId}, category: {options.CategoryId}");
                
                // The values are serialized in this order, so changing the order or the count
                // changes the message the desktop side receives.
                var message = "QUERY:" + JsonSerializer.Serialize(new bn<string, string, string, string[], string[], string[], string[], string[], bool>(
                    "ExecuteJobMultiExportQuery", 
                    jobId, 
                    options.CategoryId, 
                    options.OptionIds, 
                    options.OptionFileExtensions, 
                    options.OptionFileNames, 
                    options.ConfigItemIds, 
                    options.ConfigItemValues, 
                    options.ZipOutput
                ));
                Log.Debug($"Sending IPC query: {message}");

                var response = await Task.Run(() => _ipcClient.PushMessage(message));

                Log.Debug($"Received IPC response length: {response.Length}");
                
                if (response.StartsWith("CONTENT:", StringComparison.Ordinal))
                {
                    var jsonContent = QueryService.ExtractJsonFromResponse(response);
                    Log.Debug($"Extracted JSON content length: {jsonContent.Length}");
                    var result = System.Text.Json.JsonSerializer.Deserialize<JobMultiExportResult>(jsonContent, SnakeCaseJsonOptions.Ipc);
                    Log.Info($"Successfully deserialized multi-export result for job {jobId}");
                    return result;
                }

                Log.Warn($"Response does not start with CONTENT: - returning null. Response: {response}");
                return null;
            }
            catch (Exception ex)
            {
                Log.Error($"Error executing job multi-export for {jobId}: {ex.Message}", ex);
                return null;
            }
        }

        /// <summary>
        /// Open viewer for a specific comparison job via IPC
        /// </summary>
        public async Task<JobViewerResult> OpenViewerForJob(string jobId)
        {
            try
            {
                Log.Info($"OpenViewerForJob called for jobId: {jobId}");
                
                var message = "QUERY:" + JsonSerializer.Serialize(new bm<string, string>("OpenViewerForJobQuery", jobId));
                Log.Debug($"Sending IPC query: {message}");
                var response = await Task.Run(() => _ipcClient.PushMessage(message));

                Log.Debug($"Received IPC response length: {response.Length}");
                if (response.StartsWith("CONTENT:", StringComparison.Ordinal))
                {
                    var jsonContent = QueryService.ExtractJsonFromResponse(response);
                    Log.Debug($"Extracted JSON content length: {jsonContent.Length}");
                    var result = System.Text.Json.JsonSerializer.Deserialize<JobViewerResult>(jsonContent, SnakeCaseJsonOptions.Ipc);
                    Log.Info($"Successfully deserialized viewer result for job {jobId}");
                    return result;
                }

                Log.Warn($"Response does not start with CONTENT: - returning null. Response: {response}");
                return null;
            }
            catch (Exception ex)
            {
                Log.Error($"Error opening viewer for job {jobId}: {ex.Message}", ex);
                return null;
            }
        }

    }
}
