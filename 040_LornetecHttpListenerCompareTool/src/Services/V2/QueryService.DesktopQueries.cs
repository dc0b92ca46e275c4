using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using System.IO;
using System.Linq;
using System.Diagnostics;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.HttpListener.CompareTool.Exceptions;
using Lornetec.HttpListener.CompareTool.Models;
using Lornetec.Utilities.NetStandard.Base64;
using Lornetec.Utilities.NetStandard.Logging;
using log4net;

namespace Lornetec.HttpListener.CompareTool.Services.V2
{
    /// <summary>
    /// Modern V2 query service that handles all communication with the Lornetec Desktop app.
    /// 
    /// Supported operations:
    /// - DMS checking (document path analysis)
    /// - Recent files retrieval
    /// - DMS file picker integration
    /// - Application capabilities querying
    /// - Comparison processing
    /// - Desktop health monitoring
    /// - Open file heartbeats
    /// - File and text uploads
    /// </summary>
    public partial class QueryService : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private readonly NamedPipeClient _client;
        
        // File token service for managing local file tokens
        private readonly IFileTokenService _fileTokenService;
        
        // Long-running task registry for tracking background operations
        private readonly LongRunningTaskRegistry? _taskRegistry;
        
        /// <summary>
        /// Static storage for open files shared across all QueryService instances.
        /// This ensures open files persist across HTTP requests and service instances.
        /// 
        /// Files are not persistent. Word add-ins register their open files through heartbeats;
        /// files that don't send heartbeats are automatically removed after 3 hours of inactivity.
        /// </summary>
        private static readonly Dictionary<string, OpenFileInfo> _openFiles = new();
        
        /// <summary>
        /// Thread-safe lock object to ensure concurrent access to _openFiles dictionary is synchronized.
        /// Prevents race conditions where HTTP /api/open-files requests read while heartbeats write.
        /// </summary>
        private static readonly object _openFilesSync = new();

        /// <summary>
        /// Static storage for comparison jobs to enable async polling of background comparisons.
        /// </summary>
        private static readonly Dictionary<string, ComparisonJobInfo> _comparisonJobs = new();
        
        /// <summary>
        /// Thread-safe lock object to ensure concurrent access to _comparisonJobs dictionary is synchronized.
        /// </summary>
        private static readonly object _comparisonJobsSync = new();
        
        /// <summary>
        /// Background timer for cleaning up stale data regardless of request timing.
        /// Ensures cleanup happens even during quiet periods with no HTTP requests.
        /// </summary>
        private static readonly Timer _backgroundCleanupTimer;
        
        /// <summary>
        /// JSON serializer options for type-safe deserialization with case-insensitive property matching.
        /// </summary>
        private static readonly JsonSerializerOptions _deserializationOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            AllowTrailingCommas = true
        };
        
        /// <summary>
        /// Static instance counter for debugging multiple QueryService instances.
        /// </summary>
        private static int _instanceCounter = 0;
        
        /// <summary>
        /// Indicates whether this instance has been disposed.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Extracts JSON content from a Desktop response that may contain a CONTENT: prefix.
        /// </summary>
        /// <param name="response">The raw response from Desktop</param>
        /// <returns>The extracted JSON content, or empty string if response is null/empty</returns>
        private static string ExtractJsonFromResponse(string response)
        {
            // Empty or whitespace-only input yields "". Callers that check for empty content
            // report it as an error, and the others pass it on to deserialization.
            if (string.IsNullOrWhiteSpace(response))
            {
                Log.Warn("ExtractJsonFromResponse received empty or null response");
                return "";
            }
            
            // Desktop responses use CONTENT: prefix for successful responses with JSON payload
            if (response.StartsWith("CONTENT:", StringComparison.Ordinal))
            {
                // "CONTENT:" is exactly eight characters. For example, "CONTENT:{\"a\":1}" gives
                // "{\"a\":1}".
                var extracted = response.Substring("CONTENT:".Length);
                Log.Debug($"Extracted JSON from CONTENT: prefix. Original length: {response.Length}, Extracted length: {extracted.Length}");
                return extracted;
            }
            
            // Handle error responses - these should be processed earlier in the flow
            if (response.StartsWith("ERR:", StringComparison.Ordinal))
            {
                Log.Debug("Response starts with ERR: prefix, returning as-is for error handling");
                // An ERR: response is returned unchanged, so a caller that did not check for the
                // prefix still sees the error text.
                return response; // Let caller handle the ERR: format
            }
            
            // If no CONTENT: or ERR: prefix, return as-is (might be direct JSON or other format)
            Log.Warn($"Response does not start with CONTENT: prefix. Response starts with: '{response.Substring(0, Math.Min(20, response.Length))}'");
            // Unprefixed responses are passed through unchanged. Only the first 20 characters are
            // logged, to keep the log short.
            return response;
        }

        /// <summary>
        /// Response model for document versions queries
        /// </summary>
        public class DocumentVersionsQueryResponse
        {
            public DocumentVersion[] Versions { get; set; } = Array.Empty<DocumentVersion>();
        }

        /// <summary>
        /// Static constructor to set up background cleanup timer.
        /// </summary>
        static QueryService()
        {
            // Start background timer to clean up stale data every minute
            // This ensures cleanup happens even during periods with no HTTP requests
            _backgroundCleanupTimer = new Timer(PerformBackgroundCleanup, null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
            // The timer first fires one minute after the type is first used. It is held in a
            // static field so it is not collected.
            Log.Info("QueryService background cleanup timer initialized");
        }

        public QueryService(IPipeNameProvider pipeNameProvider)
            : this(pipeNameProvider, null, null)
        {
        }

        public QueryService(IPipeNameProvider pipeNameProvider, IFileTokenService? fileTokenService)
            : this(pipeNameProvider, fileTokenService, null)
        {
        }

        public QueryService(IPipeNameProvider pipeNameProvider, LongRunningTaskRegistry? taskRegistry)
            : this(pipeNameProvider, null, taskRegistry)
        {
        }

        public QueryService(IPipeNameProvider pipeNameProvider, IFileTokenService? fileTokenService, LongRunningTaskRegistry? taskRegistry)
        {
            // Each instance has its own pipe client. The open-file and job dictionaries are static
            // and shared by all instances.
            _client = new NamedPipeClient(pipeNameProvider, NamedPipeServerConstants.Instance);
            // The file token service may be null. Every member that uses it checks for null first
            // and throws InvalidOperationException.
            _fileTokenService = fileTokenService!; // Can be null for backward compatibility
            _taskRegistry = taskRegistry;
            
            EnsureGlobalStorageInitialized();
        }

        /// <summary>
        /// Ensures global storage is initialized once.
        /// </summary>
        private static void EnsureGlobalStorageInitialized()
        {
            // Simple counter for debugging multiple instances
            if (Interlocked.CompareExchange(ref _instanceCounter, 1, 0) == 0)
            {
                Log.Debug($"QueryService instance initialized, cleanup timer active");
            }
        }
        
        /// <summary>
        /// Background cleanup method called by timer to perform cleanup every minute.
        /// </summary>
        private static void PerformBackgroundCleanup(object? state)
        {
            // Exceptions are caught here because an unhandled exception in a
            // System.Threading.Timer callback runs on a thread-pool thread and ends the process.
            try
            {
                var removedFiles = CleanupStaleOpenFiles();
                var removedJobs = CleanupStaleComparisonJobs();
                
                // Nothing is logged on quiet minutes, to keep the log free of routine entries.
                if (removedFiles > 0 || removedJobs > 0)
                {
                    Log.Info($"Background cleanup: Removed {removedFiles} stale open files, {removedJobs} stale comparison jobs");
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error during background cleanup", ex);
            }
        }
        
        /// <summary>
        /// Cleans up stale open files that haven't been heartened recently or exceed size limits.
        /// </summary>
        /// <returns>Number of files removed</returns>
        private static int CleanupStaleOpenFiles()
        {
            // Files become stale after 3 hours without a heartbeat
            var cutoff = DateTime.UtcNow.AddMinutes(-180);
            var removedCount = 0;
            
            // The lock is held for both passes, so no heartbeat can add or refresh an entry
            // between the capacity cut and the staleness sweep.
            lock (_openFilesSync)
            {
                // Enforce maximum collection size to prevent unbounded growth
                if (_openFiles.Count >= 1000)
                {
                    // Capacity pass. Once the map holds 1000 or more entries, the oldest by
                    // LastSeen are removed until 750 remain. For example, 1012 entries gives 262
                    // removals. The staleness pass below then runs over the survivors, so no entry
                    // is counted twice in removedCount.
                    var countToRemove = _openFiles.Count - 750; // Target removal to keep under limit with buffer
                    var oldestEntries = _openFiles
                        .OrderBy(kvp => kvp.Value.LastSeen)
                        .Take(countToRemove)
                        .Select(kvp => kvp.Key)
                        .ToList();
                    
                    foreach (var id in oldestEntries)
                    {
                        _openFiles.Remove(id);
                        removedCount++;
                    }
                    
                    Log.Warn($"Open files at capacity ({1000}), removed {countToRemove} oldest entries");
                }
                
                // Normal staleness cleanup
                var staleFiles = _openFiles.Where(kvp => kvp.Value.LastSeen < cutoff).Select(kvp => kvp.Key).ToList();
                foreach (var id in staleFiles)
                {
                    _openFiles.Remove(id);
                    removedCount++;
                }
            }
            
            return removedCount;
        }
        
        /// <summary>
        /// Cleans up comparison jobs using LRU eviction strategy.
        /// Enforces size limits and removes least recently accessed jobs.
        /// </summary>
        /// <returns>Number of jobs removed</returns>
        private static int CleanupStaleComparisonJobs()
        {
            // Safety net for accidentally abandoned jobs (not user-abandoned).
            var ttlCutoff = DateTime.UtcNow.AddHours(-72);
            var removedCount = 0;
            
            lock (_comparisonJobsSync)
            {
                // Enforce maximum collection size with LRU eviction
                if (_comparisonJobs.Count >= 500)
                {
                    // Capacity pass using least-recently-accessed order. At 500 or more jobs, the
                    // list is cut to 375. For example, 530 jobs gives 155 removals. The 72-hour
                    // TTL pass then runs on what is left.
                    var countToRemove = _comparisonJobs.Count - 375; // Target removal to keep under limit with buffer
                    var lruEntries = _comparisonJobs
                        .OrderBy(kvp => kvp.Value.LastAccessedAt)
                        .Take(countToRemove)
                        .Select(kvp => kvp.Key)
                        .ToList();
                    
                    foreach (var id in lruEntries)
                    {
                        _comparisonJobs.Remove(id);
                        removedCount++;
                    }
                    
                    Log.Warn($"Comparison jobs at capacity ({500}), removed {countToRemove} least recently accessed entries");
                }
                
                // Remove truly stale jobs by TTL
                var staleJobs = _comparisonJobs.Where(kvp => kvp.Value.LastAccessedAt < ttlCutoff).Select(kvp => kvp.Key).ToList();
                foreach (var id in staleJobs)
                {
                    _comparisonJobs.Remove(id);
                    removedCount++;
                }
            }
            
            return removedCount;
        }

        /// <summary>
        /// Sends an IsDms query to the Desktop application to check if a file is a DMS-managed document.
        /// 
        /// This method:
        /// 1. Validates the file path parameter
        /// 2. Sends an IsDmsQuery to Desktop via IPC
        /// 3. Receives and processes the DMS check response
        /// 4. Returns structured DMS information
        /// 
        /// Throws:
        /// - ArgumentException: For invalid parameters
        /// - InvalidOperationException: For internal errors
        /// </summary>
        /// <param name="filePath">Absolute path to the document to check for DMS</param>
        /// <returns>DMS check result with DMS status and type</returns>
        public async Task<DmsQueryResult> CheckDmsAsync(string filePath)
        {
            // Validate input
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException("File path is required", nameof(filePath));
            }

            Log.Debug($"DMS check requested for path: {filePath}");

            try
            {
                // Create the query message
                var queryData = new { type = "IsDmsQuery", path = filePath };
                var queryMessage = $"QUERY:{JsonSerializer.Serialize(queryData)}";
                
                // Send the query to Desktop and wait for response
                var response = await Task.Run(() => _client.PushMessage(queryMessage));
                
                Log.Debug($"Raw desktop response: '{response}'");
                
                // Handle error responses from Desktop
                if (response.StartsWith("ERR:", StringComparison.Ordinal))
                {
                    // Substring(4) removes the four-character "ERR:" prefix.
                    var errorMsg = response.Substring(4); // Remove "ERR:" prefix
                    Log.Error($"DMS query failed: {errorMsg}");
                    throw new InvalidOperationException($"DMS query failed: {errorMsg}");
                }
                
                // Handle successful responses - extract JSON from CONTENT: wrapper
                var jsonContent = ExtractJsonFromResponse(response);
                
                Log.Debug($"Extracted JSON: '{jsonContent}'");
                
                if (string.IsNullOrWhiteSpace(jsonContent))
                {
                    Log.Error($"Empty JSON content after extraction from response: '{response}'");
                    throw new InvalidOperationException($"Desktop returned empty JSON content for DMS query");
                }
                
                var trimmedJson = jsonContent.Trim();
                // The first character is checked before deserializing, so plain-text replies
                // produce a clear error message instead of a JSON parse exception.
                if (!trimmedJson.StartsWith("{") && !trimmedJson.StartsWith("["))
                {
                    Log.Error($"Invalid JSON format - does not start with {{ or [. Response: '{trimmedJson}'");
                    throw new InvalidOperationException($"Desktop returned invalid JSON format for DMS query. Response: '{trimmedJson}'");
                }
                
                // Deserialize response
                var dmsResponse = JsonSerializer.Deserialize<DmsQueryResponse>(jsonContent);
                
                if (dmsResponse == null)
                {
                    throw new InvalidOperationException("Failed to parse DMS query response");
                }
                
                Log.Debug($"DMS check result: isDms={dmsResponse.IsDms}, type={dmsResponse.DmsType}");
                
                return new DmsQueryResult
                {
                    IsDms = dmsResponse.IsDms,
                    DmsType = dmsResponse.DmsType,
                    Path = filePath,
                    DocumentId = dmsResponse.DocumentId,
                    Version = dmsResponse.Version,
                    Comments = dmsResponse.Comments,
                    DisplayName = dmsResponse.DisplayName
                };
            }
            catch (Exception ex) when (!(ex is InvalidOperationException))
            {
                Log.Error($"Error during DMS query", ex);
                throw new InvalidOperationException($"Internal server error during DMS query", ex);
            }
        }

        /// <summary>
        /// Sends a GetRecentFilesQuery to the Desktop application to retrieve the last N saved comparisons.
        /// 
        /// This method:
        /// 1. Validates the count parameter (1-100)
        /// 2. Sends a GetRecentFilesQuery to Desktop via IPC
        /// 3. Receives and processes the recent files response
        /// 4. Returns structured recent file information
        /// 
        /// Throws:
        /// - ArgumentException: For invalid count parameters
        /// - InvalidOperationException: For internal errors
        /// </summary>
        /// <param name="count">Number of recent comparison files to return (1-100)</param>
        /// <returns>Recent files result with comparison file information</returns>
        public async Task<RecentFilesResult> GetRecentFilesAsync(int count)
        {
            // Validate input
            if (count <= 0 || count > 100)
            {
                throw new ArgumentException("Count must be between 1 and 100", nameof(count));
            }

            Log.Debug($"Recent files requested, count: {count}");

            try
            {
                // Create the query message
                var queryData = new { type = "GetRecentFilesQuery", count = count };
                var queryMessage = $"QUERY:{JsonSerializer.Serialize(queryData)}";
                
                // Send the query to Desktop and wait for response
                var response = await Task.Run(() => _client.PushMessage(queryMessage));
                
                // Handle error responses from Desktop
                if (response.StartsWith("ERR:", StringComparison.Ordinal))
                {
                    var errorMsg = response.Substring(4); // Remove "ERR:" prefix
                    Log.Error($"Recent files query failed: {errorMsg}");
                    throw new InvalidOperationException($"Recent files query failed: {errorMsg}");
                }
                
                // Deserialize response
                var recentFilesResponse = JsonSerializer.Deserialize<RecentFilesQueryResponse>(ExtractJsonFromResponse(response));
                
                if (recentFilesResponse == null)
                {
                    throw new InvalidOperationException("Failed to parse recent files query response");
                }
                
                Log.Debug($"Recent files result: {recentFilesResponse.Files.Length} files returned");
                
                return new RecentFilesResult
                {
                    Files = recentFilesResponse.Files,
                    Total = recentFilesResponse.Files.Length,
                    Count = count
                };
            }
            catch (Exception ex) when (!(ex is InvalidOperationException))
            {
                Log.Error($"Error during recent files query", ex);
                throw new InvalidOperationException($"Internal server error during recent files query", ex);
            }
        }

        /// <summary>
        /// Sends a PickFromDmsQuery to the Desktop application to open the appropriate DMS file picker.
        /// 
        /// This method:
        /// 1. Validates the DMS type parameter
        /// 2. Sends a PickFromDmsQuery to Desktop via IPC
        /// 3. Receives and processes the DMS file picker response
        /// 4. Returns selected DMS files or cancellation status
        /// 
        /// Throws:
        /// - ArgumentException: For invalid DMS type parameters
        /// - InvalidOperationException: For DMS configuration errors
        /// </summary>
        /// <param name="dmsType">Type of DMS picker to open</param>
        /// <returns>DMS picker result with selected files or cancellation status</returns>
        public async Task<PickFromDmsResult> ExecutePickFromDms(string dmsType)
        {
            // Validate input
            if (string.IsNullOrEmpty(dmsType))
            {
                throw new ArgumentException("DMS type cannot be null or empty", nameof(dmsType));
            }

            Log.Info($"DMS picker requested for: {dmsType}");

            // Register long-running task for DMS picker
            var taskId = Guid.NewGuid().ToString();
            var (gracePeriod, _) = TaskTimeouts.GetDefaults(TaskType.DmsPicker);
            // Registering marks the service busy to GetHealth while the picker is open. Without a
            // registry this step is skipped.
            _taskRegistry?.RegisterTask(taskId, TaskType.DmsPicker, $"Opening {dmsType} file picker", gracePeriod);
            
            Log.Info($"DMS picker task registered: {taskId}");
            
            try
            {
                // Create the query message
                var queryData = new { type = "PickFromDmsQuery", dmsType = dmsType };
                var queryMessage = $"QUERY:{JsonSerializer.Serialize(queryData)}";
                
                // Send the query to Desktop and wait for response
                // This operation may take several minutes, so handle it specially
                var response = await Task.Run(() => _client.PushMessage(queryMessage));
                
                // Handle error responses from Desktop
                if (response.StartsWith("ERR:", StringComparison.Ordinal))
                {
                    var errorMsg = response.Substring(4); // Remove "ERR:" prefix
                    Log.Error($"DMS picker query failed: {errorMsg}");
                    throw new InvalidOperationException($"DMS picker failed: {errorMsg}");
                }
                
                // Deserialize response
                var dmsPickerResponse = JsonSerializer.Deserialize<PickFromDmsQueryResponse>(ExtractJsonFromResponse(response));
                
                if (dmsPickerResponse == null)
                {
                    throw new InvalidOperationException("Failed to parse DMS picker query response");
                }
                
                Log.Info($"DMS picker result: {dmsPickerResponse.Files.Count} files returned, Cancelled: {dmsPickerResponse.Cancelled}");
                
                return new PickFromDmsResult
                {
                    Files = dmsPickerResponse.Files.Select(f => new DmsFileInfo
                    {
                        Url = f.Url,
                        FileName = f.FileName,
                        FileSource = f.FileSource,
                        DisplayName = f.DisplayName,
                        LastModified = f.LastModified,
                        SizeBytes = f.SizeBytes
                    }).ToList(),
                    Cancelled = dmsPickerResponse.Cancelled
                };
            }
            catch (Exception ex) when (!(ex is InvalidOperationException) && !(ex is ArgumentException))
            {
                Log.Error($"Error during DMS picker query for {dmsType}", ex);
                throw new InvalidOperationException($"Internal server error during DMS picker query: {ex.Message}", ex);
            }
            finally
            {
                // Always unregister the task when done
                _taskRegistry?.UnregisterTask(taskId);
                Log.Debug($"DMS picker task unregistered: {taskId}");
            }
        }

        /// <summary>
        /// Sends a GetDesktopInfoQuery to the Desktop application to retrieve version and capability information.
        /// 
        /// This method:
        /// 1. Sends a GetDesktopInfoQuery to Desktop via IPC
        /// 2. Receives and processes the capabilities response
        /// 3. Returns structured capability information
        /// 
        /// The Desktop application returns a object containing:
        /// - Version string (e.g., "1.2.3.4")
        /// - Structured capabilities with comparison matrices and feature flags
        /// 
        /// Throws:
        /// - InvalidOperationException: For internal errors
        /// </summary>
        /// <returns>Desktop capabilities result with structured capability information</returns>
        public async Task<CapabilitiesResult> GetCapabilitiesAsync()
        {
            Log.Debug("Desktop capabilities requested");

            try
            {
                // Create the query message
                var queryData = new { type = "GetDesktopInfoQuery" };
                var queryMessage = $"QUERY:{JsonSerializer.Serialize(queryData)}";
                
                // Send the query to Desktop and wait for response
                var response = await Task.Run(() => _client.PushMessage(queryMessage));
                
                Log.Debug($"Raw desktop response: '{response}'");
                Log.Debug($"Response length: {response.Length}");
                Log.Debug($"Response starts with CONTENT: {response.StartsWith("CONTENT:", StringComparison.Ordinal)}");
                
                // Handle error responses from Desktop
                if (response.StartsWith("ERR:", StringComparison.Ordinal))
                {
                    var errorMsg = response.Substring(4); // Remove "ERR:" prefix
                    Log.Error($"Desktop info query failed: {errorMsg}");
                    throw new InvalidOperationException($"Desktop info query failed: {errorMsg}");
                }
                
                // Handle successful responses - extract JSON from CONTENT: wrapper
                var jsonContent = ExtractJsonFromResponse(response);
                
                Log.Debug($"Extracted JSON: '{jsonContent}'");
                Log.Debug($"Extracted JSON length: {jsonContent.Length}");
                
                if (string.IsNullOrWhiteSpace(jsonContent))
                {
                    Log.Error($"Empty JSON content after extraction from response: '{response}'");
                    throw new InvalidOperationException($"Desktop returned empty JSON content for capabilities query");
                }
                
                var trimmedJson = jsonContent.Trim();
                if (!trimmedJson.StartsWith("{") && !trimmedJson.StartsWith("["))
                {
                    Log.Error($"Invalid JSON format - does not start with {{ or [. First 50 chars: '{trimmedJson.Substring(0, Math.Min(50, trimmedJson.Length))}'");
                    throw new InvalidOperationException($"Desktop returned invalid JSON format for capabilities query. Response starts with: '{trimmedJson.Substring(0, Math.Min(10, trimmedJson.Length))}'");
                }
                
                // Deserialize response
                var capabilitiesResponse = JsonSerializer.Deserialize<DesktopInfoQueryResponse>(jsonContent);
                
                if (capabilitiesResponse == null)
                {
                    throw new InvalidOperationException("Failed to parse desktop info query response");
                }
                
                // Handle structured capabilities response from Desktop
                if (capabilitiesResponse.Capabilities is JsonElement jsonElement && 
                    jsonElement.ValueKind == JsonValueKind.Object)
                {
                    var structuredCapabilities = JsonSerializer.Deserialize<StructuredDesktopCapabilities>(jsonElement.GetRawText());
                    if (structuredCapabilities == null)
                    {
                        throw new InvalidOperationException("Failed to parse structured capabilities from desktop");
                    }
                    
                    Log.Debug($"Desktop structured capabilities: {structuredCapabilities.ComparisonTypes.Count} comparison types, {structuredCapabilities.FormatComparisonMatrix.Count} format-comparison combinations, {structuredCapabilities.Features.Count} features, {structuredCapabilities.DmsIntegrations.Count} DMS integrations");
                    
                    return new CapabilitiesResult
                    {
                        Version = capabilitiesResponse.Version,
                        StructuredCapabilities = structuredCapabilities,
                        Locale = capabilitiesResponse.Locale
                    };
                }
                else
                {
                    // Legacy fallback - Desktop returned string array format
                    Log.Warn("Desktop returned legacy capability format - this should not happen with updated desktop");
                    // InvalidOperationException is not wrapped by the catch filter, so this
                    // message reaches the caller as-is.
                    throw new InvalidOperationException("Legacy capability format no longer supported. Please update Lornetec Desktop.");
                }
                
            }
            catch (Exception ex) when (!(ex is InvalidOperationException))
            {
                Log.Error($"Error during capabilities query", ex);
                throw new InvalidOperationException($"Internal server error during capabilities query", ex);
            }
        }

        /// <summary>
        /// Sends a GetProfilesQuery to the Desktop application to retrieve comparison profile information.
        /// 
        /// Returns available profile names as returned by the Desktop. Each entry is the fixed
        /// short name for the profile (e.g., "default", "PerChar"). UI labels are
        /// resolved from localized resources by the client.
        /// 
        /// Throws:
        /// - InvalidOperationException: For internal errors
        /// </summary>
        /// <returns>Profiles result with available comparison profiles</returns>
        public async Task<ProfilesResult> GetProfilesAsync()
        {
            Log.Debug("Profiles requested");
            
            try
            {
                // Create the query message
                var queryData = new { type = "GetProfilesQuery" };
                var queryMessage = $"QUERY:{JsonSerializer.Serialize(queryData)}";
                
                // Send the query to Desktop and wait for response
                var response = await Task.Run(() => _client.PushMessage(queryMessage));
                
                // Handle error responses from Desktop
                if (response.StartsWith("ERR:", StringComparison.Ordinal))
                {
                    var errorMsg = response.Substring(4); // Remove "ERR:" prefix
                    Log.Error($"Profiles query failed: {errorMsg}");
                    throw new InvalidOperationException($"Profiles query failed: {errorMsg}");
                }
                
                // Deserialize response
                var profilesResponse = JsonSerializer.Deserialize<ProfilesQueryResponse>(ExtractJsonFromResponse(response));
                
                if (profilesResponse == null)
                {
                    throw new InvalidOperationException("Failed to parse profiles query response");
                }
                
                Log.Debug($"Profiles result: {profilesResponse.Profiles.Length} profiles returned, current: {profilesResponse.CurrentProfile}");
                
                return new ProfilesResult
                {
                    // Use the short IDs directly; C# client resolves display names
                    Profiles = profilesResponse.Profiles,
                    CurrentProfile = profilesResponse.CurrentProfile
                };
            }
            catch (Exception ex) when (!(ex is InvalidOperationException))
            {
                Log.Error($"Error during profiles query", ex);
                throw new InvalidOperationException($"Internal server error during profiles query", ex);
            }
        }

        /// <summary>
        /// Gets the health status of the QueryService and its connection to the Desktop application.
        /// 
        /// This method performs a lightweight health check by:
        /// 1. Attempting to establish a connection to the Desktop via named pipes
        /// 2. Checking for any blocking long-running tasks
        /// 3. Reporting the enhanced health status
        /// 
        /// Health Status Levels:
        /// - "healthy": Both service and Desktop connection are operational, no blocking tasks
        /// - "busy": Service is processing a long-running task (DMS picker, comparison, etc.)
        /// - "unhealthy": Service is operational but cannot connect to Desktop
        /// - "error": Service encountered an error during health check
        /// 
        /// For unhealthy or busy statuses, a descriptive message is included.
        /// For busy status, details about the current task are included.
        /// The method does not throw exceptions - all errors are reported in the status.
        /// </summary>
        /// <returns>Enhanced health check result with task activity information</returns>
        public HealthResult GetHealth()
        {
            try
            {
                var currentVersion = GetCurrentVersion();
                
                // Clean up expired tasks first
                _taskRegistry?.CleanupExpiredTasks();
                
                // Check if any long-running tasks are active
                var activeTask = _taskRegistry?.GetActiveTask();
                
                if (activeTask != null)
                {
                    // If still within grace period, return busy without additional checks
                    if (activeTask.IsWithinGracePeriod)
                    {
                        return new HealthResult
                        {
                            Status = "busy",
                            Version = currentVersion,
                            Instance = "desktop",
                            CurrentTask = new CurrentTaskInfo
                            {
                                TaskType = activeTask.TaskType.ToString().ToLowerInvariant(),
                                Description = activeTask.Description,
                                StartTime = activeTask.StartTime,
                                Duration = activeTask.Duration,
                                GracePeriod = activeTask.GracePeriod,
                                IsWithinGracePeriod = true,
                                IsOverdue = false
                            }
                        };
                    }
                    
                    // Task has exceeded grace period - need to check app status via IPC
                    Log.Debug($"Task '{activeTask.TaskId}' ({activeTask.TaskType}) exceeded grace period - checking IPC");
                    
                    // Perform IPC health check for overdue tasks
                    bool isAppResponsive = TryIpcHealthCheck();
                    
                    if (!isAppResponsive)
                    {
                        // App exceeded grace period AND IPC is unresponsive → truly unhealthy
                        Log.Warn($"Task '{activeTask.TaskId}' ({activeTask.TaskType}) exceeded grace period and IPC is unresponsive - marking as unhealthy");
                        
                        // Unregister the unresponsive task
                        _taskRegistry?.UnregisterTask(activeTask.TaskId);
                        
                        return new HealthResult
                        {
                            Status = "unhealthy",
                            Version = currentVersion,
                            Instance = "desktop",
                            Message = $"Backend became unresponsive during {activeTask.TaskType.ToString().ToLowerInvariant()} operation"
                        };
                    }
                    else
                    {
                        // App exceeded grace period BUT IPC is responsive → long-running but healthy
                        Log.Debug($"Task '{activeTask.TaskId}' ({activeTask.TaskType}) is long-running but IPC responsive - continuing as busy");
                        return new HealthResult
                        {
                            Status = "busy",
                            Version = currentVersion,
                            Instance = "desktop",
                            CurrentTask = new CurrentTaskInfo
                            {
                                TaskType = activeTask.TaskType.ToString().ToLowerInvariant(),
                                Description = activeTask.Description,
                                StartTime = activeTask.StartTime,
                                Duration = activeTask.Duration,
                                GracePeriod = activeTask.GracePeriod,
                                IsWithinGracePeriod = false,
                                IsOverdue = activeTask.IsOverdue
                            }
                        };
                    }
                }
                
                // No active tasks - perform standard IPC connection check
                var canConnect = TryIpcHealthCheck();
                // With no active task, health depends only on whether the pipe accepts a
                // connection.
                var status = canConnect ? "healthy" : "unhealthy";
                
                return new HealthResult
                {
                    Status = status,
                    Version = currentVersion,
                    Instance = "desktop"
                };
            }
            catch (Exception ex)
            {
                Log.Error("Error during health check", ex);
                // GetCurrentVersion never throws, so it is safe to call inside this handler.
                return new HealthResult
                {
                    Status = "error",
                    Version = GetCurrentVersion(),
                    Instance = "desktop",
                    Message = "Health check failed due to internal error"
                };
            }
        }
        
        /// <summary>
        /// Performs lightweight IPC connection check for health verification.
        /// </summary>
        /// <returns>True if IPC connection successful, false otherwise</returns>
        private bool TryIpcHealthCheck()
        {
            try
            {
                return _client.CanConnect();
            }
            catch (Exception ex)
            {
                Log.Debug($"IPC connection failed: {ex.Message}");
                return false;
            }
        }
        
        /// <summary>
        /// Gets the current version using reflection, bypassing cached versions.
        /// </summary>
        private static string GetCurrentVersion()
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                var version = assembly.GetName().Version;
                // This is the version of the assembly holding this service, not Desktop's version.
                // It gives "unknown" if there is none.
                return version?.ToString() ?? "unknown";
            }
            catch
            {
                return "unknown";
            }
        }

        public async Task<CompareResult> ProcessComparison(CompareRequest request)
        {
            // Register long-running task for comparison
            var taskId = Guid.NewGuid().ToString();
            var (gracePeriod, _) = TaskTimeouts.GetDefaults(TaskType.Comparison);
            _taskRegistry?.RegisterTask(taskId, TaskType.Comparison, $"Processing comparison ({request.ComparisonType ?? "redline"})", gracePeriod);
            
            try
            {
                // Background mode (async): send message and return immediately
                if (request.BackgroundMode == true)
                {
                    // Queue background comparison - send the URL and return without waiting for the comparison
                    var messageBuilder = await BuildLornetecUrlCompareMessage(request, backgroundMode: true);
                    var lornetecUrl = messageBuilder;
                    
                    // Send message and get immediate response
                    var response = await Task.Run(() => _client.PushMessage(lornetecUrl));
                    
                    Log.Info($"Desktop response for background comparison: {response}");
                    
                    // Check if Desktop returned an error (handle both structured and simple format during transition)
                    if (response.StartsWith("ERR:", StringComparison.Ordinal))
                    {
                        // Try structured JSON first
                        var errorResponse = TryParseStructuredDesktopError(response);
                        // Structured errors are parsed first. TryParseStructuredDesktopError
                        // returns null for plain-text errors and for JSON whose Error flag is
                        // false, and the plain-text fallback below handles those.
                        if (errorResponse?.Error == true)
                        {
                            // Check for password errors
                            if (errorResponse.ErrorCode == "PASSWORD_REQUIRED" || errorResponse.ErrorCode == "INCORRECT_PASSWORD")
                            {
                                Log.Info($"Password error from Desktop (background mode): {errorResponse.ErrorCode}");
                                throw BuildPasswordExceptionFromDesktopError(request, errorResponse);
                            }
                            
                            throw new InvalidOperationException(errorResponse.ErrorMessage ?? "Comparison failed");
                        }
                        
                        // Fallback for non-structured errors (during transition)
                        var errorMessage = response.Substring(4).Trim();
                        Log.Warn($"Desktop returned non-structured error (background mode): {errorMessage}");
                        throw new InvalidOperationException(errorMessage);
                    }
                    
                    // Parse Desktop response - expects a ComparisonId property
                    var extractedContent = ExtractJsonFromResponse(response);
                    // With a Dictionary<string, object> target, each value is a JsonElement.
                    // ToString gives the element's text, so a string ComparisonId comes back
                    // without quotes.
                    var responseDict = JsonSerializer.Deserialize<Dictionary<string, object>>(extractedContent);
                    string comparisonId;
                    
                    // A missing, null or empty ComparisonId is rejected, because polling and
                    // tracking key on this ID.
                    if (responseDict?.TryGetValue("ComparisonId", out var rawValue) == true && 
                        rawValue != null && 
                        !string.IsNullOrEmpty(rawValue.ToString()))
                    {
                        comparisonId = rawValue.ToString()!;
                    }
                    else
                    {
                        Log.Error($"Desktop response missing or empty ComparisonId: {extractedContent}");
                        throw new InvalidOperationException("Desktop failed to provide a valid comparison ID");
                    }
                    
                    // Track the job for async polling
                    var job = new ComparisonJobInfo
                    {
                        JobId = comparisonId,
                        Status = "queued",
                        OriginalRequest = request
                    };
                    
                    lock (_comparisonJobsSync)
                    {
                        // The indexer overwrites any job already stored under the same ID instead
                        // of throwing.
                        _comparisonJobs[comparisonId] = job;
                    }
                    
                    // Return immediately with comparison ID
                    return new CompareResult
                    {
                        ComparisonId = comparisonId,
                        Status = "queued",
                        Message = "Background comparison started"
                    };
                }
                
                // Foreground mode (sync): send message and wait for comparison to complete
                var foregroundMessageBuilder = await BuildLornetecUrlCompareMessage(request, backgroundMode: false);
                var foregroundLornetecUrl = foregroundMessageBuilder;
                
                // Send message and wait for response
                var foregroundResponse = await Task.Run(() => _client.PushMessage(foregroundLornetecUrl));
                
                // Handle Desktop response
                if (foregroundResponse.StartsWith("ERR:", StringComparison.Ordinal))
                {
                    // Try structured JSON first
                    var errorResponse = TryParseStructuredDesktopError(foregroundResponse);
                    if (errorResponse?.Error == true)
                    {
                        // Check for password errors
                        if (errorResponse.ErrorCode == "PASSWORD_REQUIRED" || errorResponse.ErrorCode == "INCORRECT_PASSWORD")
                        {
                            Log.Info($"Password error from Desktop: {errorResponse.ErrorCode}");
                            throw BuildPasswordExceptionFromDesktopError(request, errorResponse);
                        }
                        
                        throw new InvalidOperationException(errorResponse.ErrorMessage ?? "Comparison failed");
                    }
                    
                    // Fallback for non-structured errors (during transition)
                    var errorMessage = foregroundResponse.Substring(4).Trim();
                    Log.Warn($"Desktop returned non-structured error: {errorMessage}");
                    throw new InvalidOperationException(errorMessage);
                }
                
                // Parse successful response
                var foregroundComparisonId = Guid.NewGuid().ToString();
                
                // Plain substring tests on the raw response. Any reply containing "SUCCESS" or
                // "OK" counts as completed, and that test runs before the QUEUED test.
                if (foregroundResponse.Contains("SUCCESS") || foregroundResponse.Contains("OK"))
                {
                    return new CompareResult
                    {
                        ComparisonId = foregroundComparisonId,
                        Status = "completed",
                        Message = "Comparison completed successfully"
                    };
                }
                else if (foregroundResponse.Contains("QUEUED"))
                {
                    return new CompareResult
                    {
                        ComparisonId = foregroundComparisonId,
                        Status = "queued",
                        Message = "Comparison queued for processing"
                    };
                }
                else
                {
                    // Unrecognised response
                    return new CompareResult
                    {
                        ComparisonId = foregroundComparisonId,
                        Status = "failed",
                        Message = foregroundResponse
                    };
                }
            }
            catch (DesktopPasswordException)
            {
                // Preserve structured password exceptions - don't wrap them
                throw;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Comparison failed: {ex.Message}", ex);
            }
            finally
            {
                // Always unregister the task when done
                _taskRegistry?.UnregisterTask(taskId);
                Log.Debug($"Task {taskId} unregistered");
            }
        }

        /// <summary>
        /// Sends a comparison URL to Desktop for a tracked background job and marks the job as failed if it cannot be started.
        /// </summary>
        /// <param name="jobId">The tracked job ID</param>
        /// <param name="lornetecUrl">The comparison URL to send</param>
        private async Task StartBackgroundComparisonAsync(string jobId, string lornetecUrl)
        {
            try
            {
                Log.Info($"Starting background comparison {jobId}");
                
                var response = await Task.Run(() => _client.PushMessage(lornetecUrl));
                
                Log.Info($"Desktop response for job {jobId}: {response}");
            }
            catch (Exception ex)
            {
                Log.Error($"Background comparison {jobId} failed to start", ex);
                // The status is updated only when the job is already tracked. Unknown IDs are
                // ignored.
                UpdateJobStatus(jobId, "failed", errorMessage: ex.Message, completedAt: DateTime.UtcNow);
            }
        }

        /// <summary>
        /// Updates a tracked comparison job. Only the values that are supplied are changed.
        /// </summary>
        private static void UpdateJobStatus(string jobId, string status, int? progressPercentage = null, string? progressMessage = null, string? progressStep = null, string? errorMessage = null, DateTime? completedAt = null)
        {
            lock (_comparisonJobsSync)
            {
                if (_comparisonJobs.TryGetValue(jobId, out var job))
                {
                    // The status is always replaced. Each optional value changes only when it is
                    // supplied, so passing null never clears a field.
                    job.Status = status;
                    if (progressPercentage.HasValue)
                    {
                        job.ProgressPercentage = progressPercentage.Value;
                    }
                    if (progressMessage != null)
                    {
                        job.ProgressMessage = progressMessage;
                    }
                    if (progressStep != null)
                    {
                        job.ProgressStep = progressStep;
                    }
                    if (errorMessage != null)
                    {
                        job.ErrorMessage = errorMessage;
                    }
                    if (completedAt.HasValue)
                    {
                        job.CompletedAt = completedAt.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a Lornetec URL for the compare command, resolving tokens to URL-safe base64 file data.
        /// </summary>
        /// <returns>A properly formatted Lornetec URL string</returns>
        /// <exception cref="ArgumentException">Thrown when no valid comparison input is provided</exception>
        private async Task<string> BuildLornetecUrlCompareMessage(CompareRequest request, bool backgroundMode = false)
        {
            // Shared options go in first, so they come before the file parameters in every link
            // kind, including one-click.
            var messageParts = new List<string>();
            
            // Add optional parameters first
            if (!string.IsNullOrEmpty(request.Source))
            {
                messageParts.Add($"source={Uri.EscapeDataString(request.Source)}");
            }
            
            // Add background_mode parameter when background mode is enabled
            if (backgroundMode)
            {
                messageParts.Add("background_mode=true");
            }
            
            // Always add run parameter - it determines continuation vs one-shot behavior
            messageParts.Add($"run={request.Run.ToString().ToLower(System.Globalization.CultureInfo.InvariantCulture)}");
            
            if (!string.IsNullOrEmpty(request.Profile))
            {
                messageParts.Add($"profile={Uri.EscapeDataString(request.Profile)}");
            }
            
            // Add comparison type parameter if provided
            if (!string.IsNullOrEmpty(request.ComparisonType))
            {
                messageParts.Add($"comparisonType={Uri.EscapeDataString(request.ComparisonType)}");
            }
            
            // Add hide changes parameter if provided
            if (request.HideChanges.HasValue)
            {
                messageParts.Add($"hideChanges={request.HideChanges.Value.ToString().ToLower(System.Globalization.CultureInfo.InvariantCulture)}");
            }
            
            // Add OCR parameter if provided
            // Note: UseOcr can be bool, string, or null
            if (request.UseOcr != null)
            {
                // true gives "Yes" and false gives "No". Strings pass through unchanged, and other
                // types give null, which leaves ocr out of the link.
                var ocrValue = ConvertOcrParameterToString(request.UseOcr);
                if (!string.IsNullOrEmpty(ocrValue))
                {
                    messageParts.Add($"ocr={Uri.EscapeDataString(ocrValue)}");
                }
            }

            // Add preview text parameter if provided
            if (request.PreviewText.HasValue)
            {
                messageParts.Add($"previewText={request.PreviewText.Value.ToString().ToLower(System.Globalization.CultureInfo.InvariantCulture)}");
            }

            // One-click comparison mode: Desktop resolves the documents itself
            if (request.OneClick == true)
            {
                // One-click returns before any document input is read. Any paths, tokens or
                // open-doc flag in the same request are left out of the link.
                return $"lornetec://oneclick?{string.Join("&", messageParts)}";
            }

            // Generate single URL with multiple parameter values for all comparison modes
            
            // Handle CompareOpenDocs by getting actual file paths and using multiple paths mode
            if (request.CompareOpenDocs == true)
            {
                // Get open files and convert to multiple paths format
                var openFiles = await GetOpenFilesAsync();
                
                // An empty open-file list raises ArgumentException. ProcessComparison catches it
                // and wraps it as an InvalidOperationException whose message starts with
                // "Comparison failed:".
                if (openFiles.Count == 0)
                {
                    throw new ArgumentException("No open documents found. Word add-ins must register their open files first.");
                }
                
                // Add each file path as separate files= parameter following the pattern
                foreach (var fileInfo in openFiles)
                {
                    // Every registered open document becomes its own files= entry. The list comes
                    // from GetOpenFilesAsync, so entries older than 180 minutes are dropped before
                    // this.
                    messageParts.Add($"files={Uri.EscapeDataString(fileInfo.FilePath)}");
                }
                
                var pathsMessage = string.Join("&", messageParts);
                return $"lornetec://compare?{pathsMessage}";
            }
            
            // Name/Time comparison mode: lornetec://compareversions?file=Filename.pdf&mode=nametime
            if (request.CompareVersions != null)
            {
                messageParts.Add($"file={Uri.EscapeDataString(request.CompareVersions.File)}");
                messageParts.Add($"mode={Uri.EscapeDataString(request.CompareVersions.Mode)}");
                
                var compareVersionsMessage = string.Join("&", messageParts);
                return $"lornetec://compareversions?{compareVersionsMessage}";
            }
            
            // Local file comparison mode - direct file paths
            if (!string.IsNullOrEmpty(request.OlderPath) && !string.IsNullOrEmpty(request.NewerPath))
            {
                messageParts.Add($"old={Uri.EscapeDataString(request.OlderPath)}");
                messageParts.Add($"new={Uri.EscapeDataString(request.NewerPath)}");
                
                // Add optional passwords
                if (!string.IsNullOrEmpty(request.OlderPassword))
                {
                    messageParts.Add($"oldpassword={Uri.EscapeDataString(request.OlderPassword)}");
                }
                if (!string.IsNullOrEmpty(request.NewerPassword))
                {
                    messageParts.Add($"newpassword={Uri.EscapeDataString(request.NewerPassword)}");
                }
                
                // Add optional selection metadata
                if (request.OlderSelection != null)
                {
                    var olderSelectionJson = System.Text.Json.JsonSerializer.Serialize(request.OlderSelection);
                    messageParts.Add($"oldselection={Uri.EscapeDataString(olderSelectionJson)}");
                }
                if (request.NewerSelection != null)
                {
                    var newerSelectionJson = System.Text.Json.JsonSerializer.Serialize(request.NewerSelection);
                    messageParts.Add($"newselection={Uri.EscapeDataString(newerSelectionJson)}");
                }
                
                var localFilesMessage = string.Join("&", messageParts);
                return $"lornetec://compare?{localFilesMessage}";
            }
            
            // URI handler comparison mode - tokens already encode filenames, cannot mix with direct file paths
            if (!string.IsNullOrEmpty(request.OlderToken) && !string.IsNullOrEmpty(request.NewerToken))
            {
                // Collect all expired tokens before throwing exception
                // This ensures Word add-ins can remove all expired tokens in one cycle
                var expiredTokens = new List<string>();
                // These stay null for a side whose resolution threw TokenExpiredException. The
                // non-null assertions below rely on the expired list being empty in that case.
                string? oldData = null;
                string? oldName = null;
                string? newData = null;
                string? newName = null;
                
                // Try to resolve older token
                try
                {
                    var (extractedOldData, extractedOldName) = await ResolveTokenToBase64(request.OlderToken);
                    oldData = extractedOldData;
                    oldName = extractedOldName;
                }
                catch (TokenExpiredException ex)
                {
                    expiredTokens.AddRange(ex.ExpiredTokens);
                }
                
                // Try to resolve newer token
                try
                {
                    var (extractedNewData, extractedNewName) = await ResolveTokenToBase64(request.NewerToken);
                    newData = extractedNewData;
                    newName = extractedNewName;
                }
                catch (TokenExpiredException ex)
                {
                    expiredTokens.AddRange(ex.ExpiredTokens);
                }
                
                // If any tokens are expired, throw exception with all expired tokens
                if (expiredTokens.Count > 0)
                {
                    throw new TokenExpiredException(
                        $"Token(s) have expired and need to be refreshed: {string.Join(", ", expiredTokens)}",
                        expiredTokens);
                }
                
                // Add resolved data parameters (oldData/newData are guaranteed non-null here)
                messageParts.Add($"olddata={oldData!}");
                messageParts.Add($"oldname={Uri.EscapeDataString(oldName!)}");
                messageParts.Add($"newdata={newData!}");
                messageParts.Add($"newname={Uri.EscapeDataString(newName!)}");
                
                // Add optional passwords
                if (!string.IsNullOrEmpty(request.OlderPassword))
                {
                    messageParts.Add($"oldpassword={Uri.EscapeDataString(request.OlderPassword)}");
                }
                if (!string.IsNullOrEmpty(request.NewerPassword))
                {
                    messageParts.Add($"newpassword={Uri.EscapeDataString(request.NewerPassword)}");
                }
                
                // Add optional selection metadata
                if (request.OlderSelection != null)
                {
                    var olderSelectionJson = System.Text.Json.JsonSerializer.Serialize(request.OlderSelection);
                    messageParts.Add($"oldselection={Uri.EscapeDataString(olderSelectionJson)}");
                }
                if (request.NewerSelection != null)
                {
                    var newerSelectionJson = System.Text.Json.JsonSerializer.Serialize(request.NewerSelection);
                    messageParts.Add($"newselection={Uri.EscapeDataString(newerSelectionJson)}");
                }
                
                var filedataMessage = string.Join("&", messageParts);
                return $"lornetec://compare?{filedataMessage}";
            }
            
            // Multi-comparison mode: tokens array
            if (request.Tokens != null && request.Tokens.Length > 0)
            {
                // Collect all expired tokens before throwing exception
                // This ensures Word add-ins can remove all expired tokens in one cycle
                var expiredTokens = new List<string>();
                var resolvedDataArray = new List<(string data, string name)>();
                
                // Try to resolve each token
                for (int i = 0; i < request.Tokens.Length; i++)
                {
                    try
                    {
                        var (data, name) = await ResolveTokenToBase64(request.Tokens[i]);
                        resolvedDataArray.Add((data, name));
                    }
                    catch (TokenExpiredException ex)
                    {
                        expiredTokens.AddRange(ex.ExpiredTokens);
                    }
                }
                
                // If any tokens are expired, throw exception with all expired tokens
                if (expiredTokens.Count > 0)
                {
                    throw new TokenExpiredException(
                        $"Token(s) have expired and need to be refreshed: {string.Join(", ", expiredTokens)}",
                        expiredTokens);
                }
                
                // Add all filedata parameters
                foreach (var (data, name) in resolvedDataArray)
                {
                    // Each file adds a filedata/filename pair in token order. Desktop gets them in
                    // the same order as request.Tokens, minus any token that threw.
                    messageParts.Add($"filedata={data}");
                    messageParts.Add($"filename={Uri.EscapeDataString(name)}");
                }
                
                var filedataMessage = string.Join("&", messageParts);
                return $"lornetec://compare?{filedataMessage}";
            }
            
            if (request.Paths != null && request.Paths.Length > 0)
            {
                // Multiple comparison mode: direct file paths array
                foreach (var path in request.Paths)
                {
                    messageParts.Add($"files={Uri.EscapeDataString(path)}");
                }
                
                var pathsMessage = string.Join("&", messageParts);
                return $"lornetec://compare?{pathsMessage}";
            }
            
            // No valid input provided
            throw new ArgumentException("No valid comparison input provided. Must specify tokens, paths, or one-click options.");
        }

        /// <summary>
        /// Resolves a session token to a temporary file path that Desktop can access.
        /// </summary>
        private async Task<string> ResolveTokenToTempFile(string token)
        {
            // Without a token service, tokens cannot be resolved, so this fails before any lookup.
            if (_fileTokenService == null)
            {
                throw new InvalidOperationException("File token service not available for token resolution");
            }
            
            Log.Debug($"[ResolveTokenToTempFile] Resolving token using FileTokenService: {LogSanitizer.SanitizeToken(token)}");
            
            // Use the FileTokenService to retrieve the file content with filename
            var result = await _fileTokenService.ResolveTokenToFilePathAsync(token);
            
            // A null result means the token is unknown or has expired.
            if (result == null)
            {
                Log.Error($"[ResolveTokenToTempFile] Invalid or expired token: {LogSanitizer.SanitizeToken(token)}");
                throw new TokenExpiredException($"Invalid or expired token: {token}", token);
            }
            
            Log.Debug($"[ResolveTokenToTempFile] Resolved token {LogSanitizer.SanitizeToken(token)} to existing file: {result}");
            
            // Return the file path directly - the file already exists and has the correct name
            return result;

        }

        /// <summary>
        /// Resolves a session token to base64-encoded file data for comparison processing.
        /// This method retrieves the file bytes and filename from the FileTokenService and converts to base64.
        /// </summary>
        /// <param name="token">The session token to resolve</param>
        /// <returns>Tuple of (base64Data, originalFileName)</returns>
        /// <exception cref="TokenExpiredException">Thrown when token is invalid or expired</exception>
        private async Task<(string base64Data, string fileName)> ResolveTokenToBase64(string token)
        {
            if (_fileTokenService == null)
            {
                throw new InvalidOperationException("File token service not available for token resolution");
            }
            
            Log.Debug($"[ResolveTokenToBase64] Resolving token: {LogSanitizer.SanitizeToken(token)}");
            var result = await _fileTokenService.RetrieveFileBytesAsync(token);
            
            if (result == null)
            {
                Log.Error($"[ResolveTokenToBase64] Invalid or expired token: {LogSanitizer.SanitizeToken(token)}");
                throw new TokenExpiredException($"Invalid or expired token: {token}", token);
            }
            
            var (fileBytes, fileName) = result.Value;
            
            // Debug the file data before base64 conversion
            Log.Debug($"[ResolveTokenToBase64] Retrieved file data: fileName={fileName}, size={fileBytes.Length} bytes");
            // Only the first and last 20 bytes are logged, which keeps the log small for large
            // files.
            Log.Debug($"[ResolveTokenToBase64] First 20 bytes: [{string.Join(", ", fileBytes.Take(20))}]");
            Log.Debug($"[ResolveTokenToBase64] Last 20 bytes: [{string.Join(", ", fileBytes.Skip(Math.Max(0, fileBytes.Length - 20)))}]");
            
            // Check for zip signature (PK\x03\x04 for DOCX files)
            if (fileBytes.Length >= 2)
            {
                // This signature test only adds a log line. It never rejects a file.
                var isZipFormat = fileBytes[0] == 0x50 && fileBytes[1] == 0x4B; // PK
                Log.Debug($"[ResolveTokenToBase64] File appears to be ZIP/DOCX format: {isZipFormat}");
            }
            
            // Convert bytes to base64 using URL-safe encoding for URI handler compatibility
            var base64Data = UrlSafeBase64.EncodeWithPrefix(fileBytes);
            
            Log.Debug($"[ResolveTokenToBase64] Converted to URL-safe base64, length: {base64Data.Length}");
            Log.Debug($"[ResolveTokenToBase64] Base64 prefix: {base64Data.Substring(0, Math.Min(50, base64Data.Length))}");
            
            return (base64Data, fileName);
        }


        /// <summary>
        /// Records a heartbeat for an open document instance.
        /// Unknown instances that report a file path are registered automatically and,
        /// when the file is DMS-managed, enriched with its DMS metadata.
        /// </summary>
        /// <param name="instanceId">The instance identifier</param>
        /// <param name="filePath">The file path (optional)</param>
        /// <param name="fileName">The file name (optional)</param>
        /// <param name="source">The source application (optional)</param>
        /// <returns>True if the heartbeat was recorded (or skipped for an untitled document), false if the instance is unknown and cannot be registered</returns>
        public async Task<bool> UpdateHeartbeatAsync(string instanceId, string? filePath = null, string? fileName = null, string? source = null)
        {
            return await Task.Run(async () =>
            {
                // Untitled documents have no file to compare
                if (!string.IsNullOrEmpty(filePath) && filePath.StartsWith("untitled://", StringComparison.OrdinalIgnoreCase))
                {
                    Log.Debug($"Skipping heartbeat for untitled document: {LogSanitizer.LogFileName(fileName)} (instance: {LogSanitizer.SanitizeToken(instanceId)})");
                    return true;
                }
                
                var isNewInstance = false;
                string? logMessage = null;
                
                lock (_openFilesSync)
                {
                    // For a known instance the heartbeat always refreshes LastSeen. A null or
                    // empty argument keeps the stored value, so a bare heartbeat never clears a
                    // path or name.
                    if (_openFiles.TryGetValue(instanceId, out var existingFile))
                    {
                        existingFile.LastSeen = DateTime.UtcNow;
                        if (!string.IsNullOrEmpty(filePath))
                        {
                            existingFile.FilePath = filePath;
                        }
                        if (!string.IsNullOrEmpty(fileName))
                        {
                            existingFile.FileName = fileName;
                        }
                        if (!string.IsNullOrEmpty(source))
                        {
                            existingFile.Source = source;
                        }
                        logMessage = $"Updated heartbeat for instance: {LogSanitizer.SanitizeToken(instanceId)} (file: {LogSanitizer.LogFileName(existingFile.FileName)})";
                    }
                    else if (!string.IsNullOrEmpty(filePath) && !filePath.StartsWith("untitled://", StringComparison.OrdinalIgnoreCase))
                    {
                        isNewInstance = true;
                        _openFiles[instanceId] = new OpenFileInfo
                        {
                            FilePath = filePath,
                            FileName = fileName,
                            Source = source,
                            InstanceId = instanceId,
                            LastSeen = DateTime.UtcNow
                        };
                        logMessage = $"Auto-registered new instance: {LogSanitizer.LogFileName(fileName)} from {source} (instance: {LogSanitizer.SanitizeToken(instanceId)})";
                    }
                    else
                    {
                        // An unknown instance that sends no usable path cannot be registered.
                        // false tells the caller the heartbeat was not recorded.
                        return false;
                    }
                }
                
                if (!string.IsNullOrEmpty(logMessage))
                {
                    if (isNewInstance)
                    {
                        Log.Info(logMessage);
                    }
                    else
                    {
                        Log.Debug(logMessage);
                    }
                }
                
                // Capture DMS metadata for newly registered documents
                if (isNewInstance && !string.IsNullOrEmpty(filePath))
                {
                    try
                    {
                        // The DMS check runs after the lock is released because it waits on IPC.
                        // Holding _openFilesSync across that call would block every other
                        // heartbeat and open-file read.
                        var dmsResult = await CheckDmsAsync(filePath);
                        if (dmsResult.IsDms)
                        {
                            Log.Debug($"Extracted DMS metadata: DocId={dmsResult.DocumentId}, Version={dmsResult.Version}, DisplayName={dmsResult.DisplayName}");
                            
                            lock (_openFilesSync)
                            {
                                // The entry is looked up again under the lock because background
                                // cleanup or GetOpenFilesAsync may have removed it while the DMS
                                // query ran.
                                if (_openFiles.TryGetValue(instanceId, out var registeredFile))
                                {
                                    registeredFile.DocumentId = dmsResult.DocumentId;
                                    registeredFile.Version = dmsResult.Version;
                                    registeredFile.Comments = dmsResult.Comments;
                                    registeredFile.DisplayName = dmsResult.DisplayName;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed DMS lookup does not fail the heartbeat. The instance stays
                        // registered without DMS metadata and is not checked again while it stays
                        // registered.
                        Log.Debug($"Could not extract DMS metadata for {LogSanitizer.LogFileName(fileName)}: {ex.Message}");
                    }
                }
                
                return true;
            });
        }

        /// <summary>
        /// Returns the open documents registered through heartbeats.
        /// </summary>
        /// <returns>List of file-based open documents</returns>
        public static async Task<List<OpenFileInfo>> GetOpenFilesAsync()
        {
            return await Task.Run(() =>
            {
                // Get active files from memory storage, cleaning up stale entries
                var cutoff = DateTime.UtcNow.AddMinutes(-180);
                List<OpenFileInfo> activeFiles;
                List<(string InstanceId, string FileName)> staleFiles;
                
                // Perform all dictionary operations inside lock
                lock (_openFilesSync)
                {
                    // The list holds the stored OpenFileInfo objects themselves. Later heartbeats
                    // change their fields after this list is returned.
                    activeFiles = new List<OpenFileInfo>();
                    var staleInstanceIds = new List<string>();
                    staleFiles = new List<(string InstanceId, string FileName)>();
                    
                    // Identify stale entries
                    foreach (var kvp in _openFiles)
                    {
                        if (kvp.Value.LastSeen > cutoff)
                        {
                            activeFiles.Add(kvp.Value);
                        }
                        else
                        {
                            staleInstanceIds.Add(kvp.Key);
                            staleFiles.Add((kvp.Key, kvp.Value.FileName));
                        }
                    }
                    
                    // Remove stale entries
                    foreach (var staleId in staleInstanceIds)
                    {
                        _openFiles.Remove(staleId);
                    }
                }
                
                // Log removed stale files
                foreach (var (instanceId, fileName) in staleFiles)
                {
                    Log.Info($"Removed stale open file: {LogSanitizer.LogFileName(fileName)} (instance: {LogSanitizer.SanitizeToken(instanceId)})");
                }
                
                Log.Debug($"Returning {activeFiles.Count} active open files");
                return activeFiles;
            });
        }

        /// <summary>
        /// Stores uploaded file data and returns a token for it.
        /// </summary>
        /// <param name="fileData">The file content</param>
        /// <param name="fileName">The file name</param>
        /// <param name="contentType">The content type of the file</param>
        /// <returns>Upload result with the file token</returns>
        public async Task<FileUploadResult> UploadFileAsync(byte[] fileData, string fileName, string contentType)
        {
            try
            {
                if (_fileTokenService == null)
                {
                    throw new InvalidOperationException("File token service not available");
                }
                
                Log.Debug($"Uploading file: {fileName}, size: {fileData.Length} bytes");
                
                // The stream is disposed once StoreFileAsync has finished.
                using (var stream = new MemoryStream(fileData))
                {
                    var token = await _fileTokenService.StoreFileAsync(stream, fileName);
                    
                    return new FileUploadResult
                    {
                        Token = token,
                        FileName = fileName,
                        FileSize = fileData.Length,
                        FileType = contentType
                    };
                }
            }
            catch (Exception ex)
            {
                Log.Error($"File upload failed for {fileName}", ex);
                throw new InvalidOperationException($"File upload failed: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Stores text content as a UTF-8 file and returns a token for it.
        /// </summary>
        /// <param name="content">The text content</param>
        /// <param name="fileName">The file name</param>
        /// <returns>Upload result with the file token</returns>
        public async Task<FileUploadResult> UploadTextAsync(string content, string fileName)
        {
            try
            {
                if (_fileTokenService == null)
                {
                    throw new InvalidOperationException("File token service not available");
                }
                
                Log.Debug($"Uploading text content: {fileName}, length: {content.Length} chars");
                
                // FileSize is the UTF-8 byte count, not the character count. For example, "é" is
                // one character but two bytes.
                var contentBytes = System.Text.Encoding.UTF8.GetBytes(content);
                using (var stream = new MemoryStream(contentBytes))
                {
                    var token = await _fileTokenService.StoreFileAsync(stream, fileName);
                    
                    return new FileUploadResult
                    {
                        Token = token,
                        FileName = fileName,
                        FileSize = contentBytes.Length,
                        FileType = "text/plain"
                    };
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Text upload failed for {fileName}", ex);
                throw new InvalidOperationException($"Text upload failed: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Gets document version information for a given document path.
        /// Returns a list of available versions for the document.
        /// </summary>
        /// <param name="documentPath">Path to the document</param>
        /// <returns>Array of document versions</returns>
        public async Task<DocumentVersion[]> GetDocumentVersionsAsync(string documentPath)
        {
            try
            {
                Log.Debug($"Getting document versions for path: {documentPath}");
                
                if (string.IsNullOrWhiteSpace(documentPath))
                {
                    throw new ArgumentException("Document path cannot be empty", nameof(documentPath));
                }
                
                // Create the query message
                var queryData = new { type = "GetDocumentVersionsQuery", documentPath = documentPath };
                var queryMessage = $"QUERY:{JsonSerializer.Serialize(queryData)}";
                
                // Send the query to Desktop and wait for response
                var response = await Task.Run(() => _client.PushMessage(queryMessage));
                
                // Handle error responses from Desktop
                if (response.StartsWith("ERR:", StringComparison.Ordinal))
                {
                    var errorMsg = response.Substring(4); // Remove "ERR:" prefix
                    Log.Error($"Document versions query failed: {errorMsg}");
                    
                    // Older Desktop versions don't know this query; fall back to basic file info
                    if (errorMsg.IndexOf("Unknown query type", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        Log.Warn("Desktop doesn't support GetDocumentVersionsQuery, falling back to basic file info");
                        return await GetDefaultDocumentVersionsAsync(documentPath);
                    }
                    
                    throw new InvalidOperationException($"Document versions query failed: {errorMsg}");
                }
                
                // Deserialize response
                var versionsResponse = JsonSerializer.Deserialize<DocumentVersionsQueryResponse>(ExtractJsonFromResponse(response));
                
                if (versionsResponse == null)
                {
                    throw new InvalidOperationException("Failed to parse document versions query response");
                }
                
                Log.Info($"Found {versionsResponse.Versions.Length} versions for document: {documentPath}");
                
                return versionsResponse.Versions;
            }
            catch (Exception ex)
            {
                // This catch also receives the empty-path ArgumentException thrown above. The
                // method never throws: it returns the file-system fallback or, failing that, an
                // empty array.
                Log.Error($"Failed to get document versions for {documentPath}", ex);
                // Return minimal default to prevent Word add-in errors
                try
                {
                    return await GetDefaultDocumentVersionsAsync(documentPath);
                }
                catch
                {
                    return Array.Empty<DocumentVersion>();
                }
            }
        }

        /// <summary>
        /// Creates default document version information for simple file-based comparisons.
        /// </summary>
        /// <param name="documentPath">Path to the document</param>
        /// <returns>Array containing the current version</returns>
        private static Task<DocumentVersion[]> GetDefaultDocumentVersionsAsync(string documentPath)
        {
            try
            {
                // FileInfo throws for malformed paths. The catch below turns that into an empty
                // array, just like a missing file.
                var fileInfo = new FileInfo(documentPath);
                if (!fileInfo.Exists)
                {
                    return Task.FromResult(Array.Empty<DocumentVersion>());
                }

                var currentVersion = new DocumentVersion
                {
                    Version = "Current",
                    Name = fileInfo.Name,
                    Path = fileInfo.FullName,
                    LastModified = fileInfo.LastWriteTime,
                    Size = fileInfo.Length,
                    IsLatest = true,
                    FileExtension = fileInfo.Extension
                };

                return Task.FromResult(new[] { currentVersion });
            }
            catch
            {
                return Task.FromResult(Array.Empty<DocumentVersion>());
            }
        }

        /// <summary>
        /// Extracts version information from document file names.
        /// </summary>
        /// <param name="fileName">Document file name</param>
        /// <param name="baseFileName">Base file name to compare against</param>
        /// <returns>Version string</returns>
        private static string ExtractVersionFromFileName(string fileName, string baseFileName)
        {
            // Checks run in a fixed order, and the first match wins. "final_draft.docx" gives
            // "Draft". "Report_v3.docx" gives "v3". "Report (2).docx" gives "v2". A name matching
            // the base name exactly gives "Original".
            var lowerFileName = fileName.ToLowerInvariant();
            var lowerBaseFileName = baseFileName.ToLowerInvariant();
            
            // Check for common version patterns
            if (lowerFileName.Contains("draft"))
                return "Draft";
            if (lowerFileName.Contains("final"))
                return "Final";
            if (lowerFileName.Contains("copy"))
                return "Copy";
                
            // Check for numeric suffixes (v1, v2, etc.)
            if (lowerFileName.Contains("_v"))
            {
                var versionIndex = lowerFileName.IndexOf("_v", StringComparison.Ordinal);
                // The index comes from the lower-cased name but is applied to the original, so the
                // version text keeps its case. Text up to the first dot is kept.
                var versionNumber = fileName.Substring(versionIndex + 2);
                var dotIndex = versionNumber.IndexOf('.');
                if (dotIndex > 0)
                {
                    versionNumber = versionNumber.Substring(0, dotIndex);
                }
                return $"v{versionNumber}";
            }
            
            // Check for number in parentheses (1), (2), etc.
            if (lowerFileName.Contains("(") && lowerFileName.Contains(")"))
            {
                var startParen = lowerFileName.IndexOf('(');
                var endParen = lowerFileName.IndexOf(')', startParen);
                if (endParen > startParen)
                {
                    var versionNumber = fileName.Substring(startParen + 1, endParen - startParen - 1);
                    // Only a whole number inside the first pair of parentheses counts. "Report
                    // (draft)" does not reach here, and "Report (x)" falls through.
                    if (int.TryParse(versionNumber, out var parsedNumber))
                    {
                        return $"v{parsedNumber}";
                    }
                }
            }
            
            // If it exactly matches the base file name, it's likely the original
            if (string.Equals(Path.GetFileNameWithoutExtension(fileName), baseFileName, StringComparison.OrdinalIgnoreCase))
            {
                return "Original";
            }
            
            return "Unknown";
        }
        
        /// <summary>
        /// Determines if the given file name represents a draft version.
        /// </summary>
        /// <param name="fileName">File name to check</param>
        /// <returns>True if the file appears to be a draft</returns>
        private static bool IsDraftVersion(string fileName)
        {
            var lowerFileName = fileName.ToLowerInvariant();
            // Matches names containing draft, temp or a tilde anywhere, in any case.
            return lowerFileName.Contains("draft") || 
                   lowerFileName.Contains("temp") || 
                   lowerFileName.Contains("~") ||
                   lowerFileName.StartsWith("~$", StringComparison.Ordinal);
        }
        
        /// <summary>
        /// Generates a user-friendly description for a document version.
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <param name="isLatest">Whether this is the latest version</param>
        /// <returns>Human-readable description</returns>
        private static string GenerateVersionDescription(string fileName, bool isLatest)
        {
            // The latest flag overrides any keyword in the file name.
            if (isLatest)
                return "Current version";
                
            var lowerFileName = fileName.ToLowerInvariant();
            
            if (lowerFileName.Contains("draft"))
                return "Draft version";
            if (lowerFileName.Contains("final"))
                return "Final version";
            if (lowerFileName.Contains("copy"))
                return "Copy of original";
                
            return "Previous version";
        }
        
        /// <summary>
        /// Attempts to extract author information from a document version.
        /// </summary>
        /// <param name="versionPath">Version path</param>
        /// <returns>Author name or null if unavailable</returns>
        private static string? ExtractAuthorInfo(string versionPath)
        {
            try
            {
                _ = new FileInfo(versionPath);
                // Document metadata is not read, so no author is available
                return null;
            }
            catch
            {
                return null;
            }
        }
        
        /// <summary>
        /// Gets the FileTokenService instance for use by other services
        /// </summary>
        /// <returns>The FileTokenService instance</returns>
        public IFileTokenService GetFileTokenService()
        {
            if (_fileTokenService == null)
            {
                throw new InvalidOperationException("FileTokenService is not available in this QueryService instance");
            }
            return _fileTokenService;
        }

        /// <summary>
        /// Attempts to parse a structured Desktop error response.
        /// Returns null if the response is not structured JSON (e.g., legacy string format).
        /// </summary>
        /// <param name="response">Raw response from Desktop</param>
        /// <returns>Parsed error response if structured, null otherwise</returns>
        private static DesktopErrorResponse? TryParseStructuredDesktopError(string response)
        {
            try
            {
                // Extract "ERR:" prefix if present
                var errorContent = response.StartsWith("ERR:", StringComparison.Ordinal)
                    ? response.Substring(4).Trim()
                    : response;

                // Check if it's structured JSON (starts with { after trimming whitespace)
                if (string.IsNullOrWhiteSpace(errorContent) || 
                    !errorContent.TrimStart().StartsWith("{", StringComparison.Ordinal))
                {
                    return null; // Not a JSON structured error
                }

                // Try to deserialize as structured Desktop error response
                var errorResponse = JsonSerializer.Deserialize<DesktopErrorResponse>(errorContent, _deserializationOptions);
                
                if (errorResponse == null || !errorResponse.Error)
                {
                    return null; // Deserialization failed or not an error response
                }

                return errorResponse;
            }
            catch (System.Text.Json.JsonException ex)
            {
                // JSON parsing failed - structure might be invalid
                LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType).Debug($"Failed to parse Desktop error response as structured JSON: {ex.Message}");
                return null;
            }
            catch (Exception ex)
            {
                // Unexpected error - log and fall back to non-structured handling
                LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType).Warn($"Unexpected error parsing Desktop error response: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Builds a DesktopPasswordException from a structured Desktop error response.
        /// </summary>
        /// <param name="request">The original comparison request</param>
        /// <param name="errorResponse">The parsed Desktop error response</param>
        /// <returns>A DesktopPasswordException with appropriate password error details</returns>
        private static DesktopPasswordException BuildPasswordExceptionFromDesktopError(
            CompareRequest request,
            DesktopErrorResponse errorResponse)
        {
            // Use Desktop's error details rather than guessing which file needs the password
            // Desktop tells us exactly which file failed validation (OlderNeedsPassword or NewerNeedsPassword)
            var errorDetails = errorResponse.ErrorDetails;
            var olderNeedsPassword = errorDetails?.OlderNeedsPassword ?? false;
            var newerNeedsPassword = errorDetails?.NewerNeedsPassword ?? false;
            
            // If Desktop didn't specify which file(s), default to false for both
            if (errorDetails?.OlderNeedsPassword == null && errorDetails?.NewerNeedsPassword == null)
            {
                // Default to false to avoid showing prompts for files that don't need passwords
                LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType).Warn("Desktop returned password error but didn't specify which file(s). Defaulting to false.");
            }
            
            var passwordErrorDetails = new PasswordErrorDetails
            {
                ErrorCode = errorResponse.ErrorCode!,
                OlderNeedsPassword = olderNeedsPassword,
                NewerNeedsPassword = newerNeedsPassword,
                // Populate file names from Desktop error details
                OlderFileName = errorDetails?.OlderFileName,
                NewerFileName = errorDetails?.NewerFileName,
                // Original tokens/paths for follow-up password retry
                OlderToken = request.OlderToken,
                NewerToken = request.NewerToken,
                OlderPath = request.OlderPath,
                NewerPath = request.NewerPath
            };

            var standardError = new StandardError
            {
                Category = "FILE_OPERATION",
                Message = errorResponse.ErrorMessage ?? "Password required",
                Details = passwordErrorDetails
            };

            return new DesktopPasswordException(standardError);
        }

        #region Job Status and Background Comparison Methods

        /// <summary>
        /// Gets comparison job status by ID.
        /// </summary>
        /// <param name="jobId">Comparison job ID</param>
        /// <returns>Job information or null if not found</returns>
        public static ComparisonJobInfo? GetJobStatus(string jobId)
        {
            lock (_comparisonJobsSync)
            {
                if (_comparisonJobs.TryGetValue(jobId, out var job))
                {
                    // Update access time for LRU tracking
                    job.LastAccessedAt = DateTime.UtcNow;
                    return job;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the real job status from Desktop via IPC.
        /// </summary>
        public async Task<ComparisonJobInfo?> GetRealJobStatus(string jobId)
        {
            try
            {
                Log.Debug($"Getting job status for: {jobId}");
                
                // Create the query message for job status
                var queryData = new { type = "GetJobStatusQuery", jobId = jobId };
                var queryMessage = $"QUERY:{JsonSerializer.Serialize(queryData)}";
                
                Log.Debug($"Sending IPC query: {queryMessage}");
                
                // Send the query to Desktop and wait for response
                var response = await Task.Run(() => _client.PushMessage(queryMessage));
                
                Log.Debug($"Desktop IPC response: {response}");
                
                // Handle successful responses with CONTENT: prefix
                if (response.StartsWith("CONTENT:", StringComparison.Ordinal))
                {
                    var jsonContent = ExtractJsonFromResponse(response);
                    
                    // Debug logging to understand what desktop is sending
                    Log.Debug($"Extracted JSON content: {jsonContent}");
                    
                    // Add null check before deserialization
                    if (string.IsNullOrWhiteSpace(jsonContent))
                    {
                        Log.Warn($"Empty JSON content from desktop response for job {jobId}");
                        return null;
                    }
                    
                    // Handle Desktop's structured response format
                    var rawResponse = JsonSerializer.Deserialize<Dictionary<string, object>>(jsonContent);
                    if (rawResponse == null)
                    {
                        Log.Warn($"Failed to deserialize JSON content for job {jobId}: {jsonContent}");
                        return null;
                    }
                    
                    Log.Debug($"Successfully deserialized status data with {rawResponse.Count} properties");
                    
                    // Add defaults for null/missing step timing information
                    int? currentStepEstimatedMs = null;
                    // Desktop's key is CurrentStepEstimateMs. A null or non-integer value leaves
                    // the estimate null, not 0.
                    if (rawResponse.TryGetValue("CurrentStepEstimateMs", out var estimateValue) && 
                        estimateValue != null && 
                        int.TryParse(estimateValue.ToString(), out var estMs))
                    {
                        currentStepEstimatedMs = estMs;
                    }
                    
                    DateTime? currentStepStartTime = null;
                    if (rawResponse.TryGetValue("CurrentStepStartTime", out var startTimeValue) && 
                        startTimeValue != null)
                    {
                        var timeString = startTimeValue.ToString();
                        // DateTime.TryParse uses the current culture and keeps whatever offset or
                        // kind the text carries. A string it cannot parse leaves the start time
                        // null.
                        if (!string.IsNullOrEmpty(timeString) && DateTime.TryParse(timeString, out var parsedTime))
                        {
                            currentStepStartTime = parsedTime;
                        }
                    }
                    
                    // Transform response back to ComparisonJobInfo
                    return new ComparisonJobInfo
                    {
                        JobId = rawResponse.TryGetValue("JobId", out var id) ? id?.ToString() ?? "" : jobId,
                        Status = rawResponse.TryGetValue("Status", out var status) ? status?.ToString() ?? "unknown" : "unknown",
                        ProgressPercentage = rawResponse.TryGetValue("ProgressPercentage", out var percentage) && 
                                           percentage != null && 
                                           int.TryParse(percentage.ToString(), out var pct) ? pct : 0,
                        ProgressMessage = rawResponse.TryGetValue("ProgressMessage", out var message) ? message?.ToString() : null,
                        ProgressStep = rawResponse.TryGetValue("CurrentStep", out var step) ? step?.ToString() : null,
                        CurrentStepEstimateMs = currentStepEstimatedMs,
                        CurrentStepStartTime = currentStepStartTime,
                        ErrorMessage = rawResponse.TryGetValue("ErrorMessage", out var error) ? error?.ToString() : null,
                    };
                }
                
                // Error replies and any reply without the CONTENT: prefix return null. Callers see
                // the same result as for an unknown job.
                return null; // Job not found or error response
            }
            catch (Exception ex)
            {
                Log.Error($"Error getting real job status for {jobId}: {ex.Message}", ex);
                return null;
            }
        }

        /// <summary>
        /// Cancels a specific comparison job via IPC to Desktop.
        /// </summary>
        /// <param name="jobId">The job ID to cancel</param>
        /// <returns>True if cancellation was successful</returns>
        public async Task<bool> CancelJobViaIpc(string jobId)
        {
            try
            {
                var queryMessage = $"QUERY:{JsonSerializer.Serialize(new { type = "CancelJobQuery", jobId })}";
                var response = await Task.Run(() => _client.PushMessage(queryMessage));
                
                // Success needs both the CONTENT: prefix and the substring "cancelled" anywhere in
                // the response. Any other reply, or an exception, gives false.
                return response.StartsWith("CONTENT:", StringComparison.Ordinal) && response.Contains("cancelled");
            }
            catch (Exception ex)
            {
                Log.Error($"Error cancelling job {jobId} via IPC: {ex.Message}", ex);
                return false;
            }
        }

        /// <summary>
        /// Cancels a specific comparison job.
        /// </summary>
        /// <param name="jobId">Comparison job ID</param>
        /// <returns>True if job was cancelled, false if not found or already completed</returns>
        public static bool CancelJob(string jobId)
        {
            lock (_comparisonJobsSync)
            {
                if (_comparisonJobs.TryGetValue(jobId, out var job))
                {
                    // Only a job whose status is "processing" can be cancelled here. Jobs stored
                    // by ProcessComparison start as "queued", and this method does not change
                    // that.
                    if (job.Status == "processing")
                    {
                        job.Status = "cancelled";
                        job.CompletedAt = DateTime.UtcNow;
                        job.ProgressMessage = "Comparison cancelled by user";
                        return true;
                    }
                }
                return false;
            }
        }


        /// <summary>
        /// Gets comparison job export options from Desktop application.
        /// </summary>
        /// <param name="jobId">The job ID to get export options for</param>
        /// <returns>Job export options result with available export categories and options from Desktop</returns>
        public async Task<JobExportOptionsResult?> GetJobExportOptions(string jobId)
        {
            try
            {
                Log.Info($"GetJobExportOptions called for jobId: {jobId}");
                
                // Create the query message for job export options
                var queryData = new { type = "GetJobExportOptionsQuery", jobId = jobId };
                var queryMessage = $"QUERY:{JsonSerializer.Serialize(queryData)}";
                
                Log.Debug($"Sending IPC query: {queryMessage}");
                
                // Send the query to Desktop and wait for response
                var response = await Task.Run(() => _client.PushMessage(queryMessage));
                
                Log.Debug($"Received IPC response length: {response.Length}");
                
                if (response.StartsWith("CONTENT:", StringComparison.Ordinal))
                {
                    // Extract the JSON content from the IPC response
                    var jsonContent = ExtractJsonFromResponse(response);
                    Log.Debug($"Extracted JSON content length: {jsonContent.Length}");
                    
                    // Deserialize the export options result (uses Newtonsoft.Json for CamelCase property names)
                    var exportOptionsResult = Newtonsoft.Json.JsonConvert.DeserializeObject<JobExportOptionsResult>(jsonContent);
                    Log.Info($"Successfully deserialized export options for job {jobId}");
                    
                    return exportOptionsResult;
                }
                
                // Handle CONTENT errors or unexpected responses gracefully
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
        /// Gets comparison job changes data from Desktop application.
        /// </summary>
        /// <param name="jobId">The job ID to get changes data for</param>
        /// <returns>Job changes data result containing the changes array from Desktop</returns>
        public async Task<JobChangesDataResult?> GetJobChangesData(string jobId)
        {
            try
            {
                Log.Info($"GetJobChangesData called for jobId: {jobId}");
                
                // Create the query message for job changes data
                var queryData = new { type = "GetJobChangesDataQuery", jobId = jobId };
                var queryMessage = $"QUERY:{JsonSerializer.Serialize(queryData)}";
                
                Log.Debug($"Sending IPC query: {queryMessage}");
                
                // Send the query to Desktop and wait for response
                var response = await Task.Run(() => _client.PushMessage(queryMessage));
                
                Log.Debug($"Received IPC response length: {response.Length}");
                
                if (response.StartsWith("CONTENT:", StringComparison.Ordinal))
                {
                    // Extract the JSON content from the IPC response
                    var jsonContent = ExtractJsonFromResponse(response);
                    Log.Debug($"Extracted JSON content length: {jsonContent.Length}");
                    
                    // Deserialize the changes data result
                    var changesDataResult = JsonSerializer.Deserialize<JobChangesDataResult>(jsonContent);
                    Log.Info($"Successfully deserialized changes data for job {jobId}");
                    
                    return changesDataResult;
                }
                
                // Handle CONTENT errors or unexpected responses gracefully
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
        /// Executes a multi-export operation on a completed comparison job.
        /// Sends IPC query to Desktop application to perform the actual exports.
        /// </summary>
        /// <param name="jobId">The ID of the comparison job to export from</param>
        /// <param name="options">The multi-export options specifying what to export</param>
        /// <returns>The result of the multi-export operation including export details</returns>
        public async Task<JobMultiExportResult?> ExecuteJobMultiExport(string jobId, Controllers.V2.MultiExportOptions options)
        {
            try
            {
                Log.Info($"ExecuteJobMultiExport called for jobId: {jobId}, category: {options.CategoryId}");
                 
                // Create the query message for job multi-export execution
                var queryData = new { 
                    type = "ExecuteJobMultiExportQuery", 
                    jobId = jobId,
                    categoryId = options.CategoryId,
                    optionIds = options.OptionIds,
                    optionFileExtensions = options.OptionFileExtensions,
                    optionFileNames = options.OptionFileNames,
                    configItemIds = options.ConfigItemIds,
                    configItemValues = options.ConfigItemValues,
                    zipOutput = options.ZipOutput
                };
                var queryMessage = $"QUERY:{JsonSerializer.Serialize(queryData)}";
                
                Log.Debug($"Sending IPC query: {queryMessage}");
                
                // Send the query to Desktop and wait for response
                // Use Task.Run to avoid blocking the calling thread
                var response = await Task.Run(() => _client.PushMessage(queryMessage));
                
                Log.Debug($"Received IPC response length: {response.Length}");
                
                // Desktop returns responses in "CONTENT:" format for successful operations
                if (response.StartsWith("CONTENT:", StringComparison.Ordinal))
                {
                    // Extract the JSON content from the IPC response
                    var jsonContent = ExtractJsonFromResponse(response);
                    Log.Debug($"Extracted JSON content length: {jsonContent.Length}");
                    
                    // Deserialize the multi-export result
                    var multiExportResult = JsonSerializer.Deserialize<JobMultiExportResult>(jsonContent);
                    Log.Info($"Successfully deserialized multi-export result for job {jobId}");
                    
                    return multiExportResult;
                }
                else
                {
                    Log.Warn($"Response does not start with CONTENT: - returning null. Response: {response}");
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error executing job multi-export for {jobId}: {ex.Message}", ex);
                return null;
            }
        }

        /// <summary>
        /// Opens a comparison job in the Desktop viewer via IPC.
        /// Sends an OpenViewerForJobQuery to Desktop.
        /// </summary>
        /// <param name="jobId">The ID of the comparison job to view</param>
        /// <returns>Viewer result containing success status and any error message</returns>
        public async Task<JobViewerResult?> OpenViewerForJob(string jobId)
        {
            try
            {
                Log.Info($"OpenViewerForJob called for jobId: {jobId}");
                 
                // Create the query message for job viewer
                var queryData = new { 
                    type = "OpenViewerForJobQuery", 
                    jobId = jobId
                };
                var queryMessage = $"QUERY:{JsonSerializer.Serialize(queryData)}";
                
                Log.Debug($"Sending IPC query: {queryMessage}");
                
                // Send the query to Desktop and wait for response
                // Use Task.Run to avoid blocking the calling thread
                var response = await Task.Run(() => _client.PushMessage(queryMessage));
                
                Log.Debug($"Received IPC response length: {response.Length}");
                
                // Desktop returns responses in "CONTENT:" format for successful operations
                if (response.StartsWith("CONTENT:", StringComparison.Ordinal))
                {
                    // Extract the JSON content from the IPC response
                    var jsonContent = ExtractJsonFromResponse(response);
                    Log.Debug($"Extracted JSON content length: {jsonContent.Length}");
                    
                    // Deserialize the viewer result
                    var viewerResult = JsonSerializer.Deserialize<JobViewerResult>(jsonContent);
                    Log.Info($"Successfully deserialized viewer result for job {jobId}");
                    
                    return viewerResult;
                }
                else
                {
                    Log.Warn($"Response does not start with CONTENT: - returning null. Response: {response}");
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error opening viewer for job {jobId}: {ex.Message}", ex);
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Converts the UseOcr parameter (boolean or string) to the string passed to Desktop.
        /// </summary>
        /// <param name="useOcr">Parameter value: true/false or a string</param>
        /// <returns>"Yes"/"No" for booleans, the string itself for strings, otherwise null</returns>
        private static string? ConvertOcrParameterToString(object? useOcr)
        {
            // Handle boolean parameters
            if (useOcr is bool boolValue)
            {
                return boolValue ? "Yes" : "No";
            }

            // Handle string parameters
            if (useOcr is string stringValue)
            {
                // Return as-is - Desktop handles string parsing directly
                return stringValue;
            }

            return null;
        }

        /// <summary>
        /// Disposes the QueryService and releases all resources.
        /// Idempotent - can be called multiple times safely.
        /// </summary>
        public void Dispose()
        {
            // Only the disposed flag changes. The static timer and dictionaries outlive every
            // instance.
            if (_disposed)
            {
                return; // Already disposed, return immediately
            }
            
            _disposed = true;
            GC.SuppressFinalize(this);
        }

    }
}
