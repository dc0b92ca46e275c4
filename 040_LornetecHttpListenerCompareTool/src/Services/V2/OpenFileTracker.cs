using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OpenFileInfo = Lornetec.HttpListener.CompareTool.Models.OpenFileInfo;
using log4net;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.Utilities.NetStandard.Logging;

namespace Lornetec.HttpListener.CompareTool.Services.V2
{
    /// <summary>
    /// Tracks currently open documents per Word instance.
    /// Supports auto-registration and DMS metadata extraction.
    /// </summary>
    public class OpenFileTracker
    {
        /// <summary>
        /// Logger is keyed to the declaring type, so entries from this tracker can be filtered by
        /// class name.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType);
        private readonly IPipeNameProvider _pipeNameProvider;
        /// <summary>
        /// Optional; when null, auto-registered instances never receive DMS metadata.
        /// </summary>
        private readonly Func<string, Task<DmsQueryResult>>? _checkDmsAsync;

        // Track open files by instance ID: InstanceId -> OpenFileInfo
        private static readonly Dictionary<string, OpenFileInfo> _openFiles = new();
        /// <summary>
        /// Guards the static dictionary, which is shared by every tracker instance and by the
        /// static cleanup method.
        /// </summary>
        private static readonly object _lock = new();

        /// <summary>
        /// Only the pipe provider's Username is read here; it stamps new entries and filters reads
        /// by user.
        /// </summary>
        public OpenFileTracker(IPipeNameProvider pipeNameProvider, Func<string, Task<DmsQueryResult>>? checkDmsAsync = null)
        {
            _pipeNameProvider = pipeNameProvider;
            _checkDmsAsync = checkDmsAsync;
        }

        /// <summary>
        /// Updates the heartbeat for a specific instance, indicating it's still active.
        /// If the instance is not registered, auto-registers it (for auto-sync support).
        /// Newly auto-registered instances also get DMS metadata if the file is a DMS document.
        /// </summary>
        public async Task<bool> UpdateHeartbeatAsync(string instanceId, string? filePath = null, string? fileName = null, string? source = null)
        {
            // Run logic on background thread and return async task
            return await Task.Run(async () =>
            {
                // SKIP auto-registration of unsaved/untitled documents
                if (!string.IsNullOrEmpty(filePath) &&
                    filePath.StartsWith("untitled://", StringComparison.OrdinalIgnoreCase) )
                {
                    // Untitled documents are never stored, yet true is returned so the caller does
                    // not treat the heartbeat as a failure and shut down.
                    Log.Debug($"Skipping heartbeat for untitled document: {LogSanitizer.LogFileName(fileName)} (instance: {LogSanitizer.SanitizeToken(instanceId)})");
                    return true; // Return true to not trigger shutdown
                }

                // Both values are set inside the lock and used after it, so logging and the DMS
                // call run without holding the lock.
                bool wasAutoRegistered = false;
                string? registrationMessage = null;

                lock (_lock)
                {
                    // Check if instance exists
                    if (_openFiles.TryGetValue(instanceId, out var existingInfo))
                    {
                        // Update existing instance
                        existingInfo.LastSeen = DateTime.UtcNow;

                        // Track what was received vs what is stored (for diagnostic logging)
                        var oldFilePath = existingInfo.FilePath;
                        // Recorded before the update so the log can tell an empty heartbeat from
                        // one carrying a path.
                        var filePathReceived = !string.IsNullOrEmpty(filePath);

                        // Update source if provided
                        if (!string.IsNullOrEmpty(source))
                        {
                            // Empty source, path or name never overwrite stored values, so a
                            // partial heartbeat only refreshes LastSeen.
                            existingInfo.Source = source;
                        }

                        // Update filePath only if new value is provided (don't overwrite with empty)
                        if (!string.IsNullOrEmpty(filePath))
                        {
                            existingInfo.FilePath = filePath;
                        }

                        // Update fileName only if non-empty
                        if (!string.IsNullOrEmpty(fileName))
                        {
                            existingInfo.FileName = fileName;
                        }

                        // Built under the lock from the stored values, then logged after release.
                        registrationMessage = $"Updated heartbeat for instance: {LogSanitizer.SanitizeToken(instanceId)} " +
                                              $"(file: {LogSanitizer.LogFileName(existingInfo.FileName)}) " +
                                              $"[FilePath: received={(filePathReceived ? "OK" : "[EMPTY]")}, " +
                                              $"stored={(!string.IsNullOrEmpty(existingInfo.FilePath) ? "OK" : "[EMPTY]")}, " +
                                              $"changed={oldFilePath != existingInfo.FilePath}]";
                    }
                    else if (!string.IsNullOrEmpty(filePath) && !filePath.StartsWith("untitled://", StringComparison.OrdinalIgnoreCase))
                    {
                        // Auto-register new instance with actual file (not untitled)
                        wasAutoRegistered = true;

                        // A new entry needs a real path; an unknown instance with no path returns
                        // false below and is not added.
                        _openFiles[instanceId] = new OpenFileInfo
                        {
                            FilePath = filePath,
                            FileName = fileName,
                            Source = source,
                            InstanceId = instanceId,
                            LastSeen = DateTime.UtcNow,
                            Username = _pipeNameProvider.Username
                        };

                        registrationMessage = $"Auto-registered new instance: {LogSanitizer.LogFileName(fileName)} from {source} (instance: {LogSanitizer.SanitizeToken(instanceId)})";
                    }
                    else
                    {
                        // Not found and no file path provided - don't auto-register
                        return false;
                    }
                } // end lock

                // Registrations log at Info and routine heartbeats at Debug, so steady heartbeats
                // stay out of Info logs.
                if (!string.IsNullOrEmpty(registrationMessage))
                {
                    if (wasAutoRegistered)
                    {
                        Log.Info(registrationMessage);
                    }
                    else
                    {
                        Log.Debug(registrationMessage);
                    }
                }

                // Extract DMS metadata only for newly auto-registered instances
                bool shouldExtractDms = wasAutoRegistered &&
                    !string.IsNullOrEmpty(filePath) &&
                    _checkDmsAsync != null;

                // Only the first heartbeat that registers an instance triggers a DMS query; later
                // heartbeats for it never do.
                if (shouldExtractDms)
                {
                    try
                    {
                        // Awaited outside the lock, so other heartbeats are not blocked while the
                        // query runs.
                        var dmsResult = await _checkDmsAsync!(filePath!);
                        if (dmsResult.IsDms)
                        {
                            Log.Debug($"Extracted DMS metadata: DocId={dmsResult.DocumentId}, Version={dmsResult.Version}, DisplayName={dmsResult.DisplayName}");

                            lock (_lock)
                            {
                                // The entry is looked up again because cleanup may have removed it
                                // while the query ran; if gone, the metadata is dropped.
                                if (_openFiles.TryGetValue(instanceId, out var existingInfo))
                                {
                                    existingInfo.DocumentId = dmsResult.DocumentId;
                                    existingInfo.Version = dmsResult.Version;
                                    existingInfo.Comments = dmsResult.Comments;
                                    existingInfo.DisplayName = dmsResult.DisplayName;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // DMS extraction failed (e.g., DMS not logged in, network error) - log as debug, continue without DMS metadata
                        Log.Debug($"Could not extract DMS metadata for {LogSanitizer.LogFileName(fileName)}: {ex.Message}");
                    }
                }

                // Also returned when DMS extraction throws, since that failure only costs the
                // metadata.
                return true;
            });
        }

        /// <summary>
        /// Gets all currently open files for the instance owner (filters out stale entries older than 3 hours).
        /// Only returns open files for the current Windows user.
        /// </summary>
        /// <returns>List of open files, or empty list if none found</returns>
        public async Task<List<OpenFileInfo>> GetOpenFilesAsync()
        {
            // Run blocking logic on background thread and return async task
            return await Task.Run(() =>
            {
                // Entries last seen 180 minutes or more ago count as stale, e.g. one seen at 09:00
                // is dropped by a read at 12:00.
                var cutoffTime = DateTime.UtcNow.AddMinutes(-180); // 180 minutes = 3 hours
                // When null, no user filter applies and every fresh entry is returned.
                var currentUser = _pipeNameProvider.Username; // Current Windows user (null if unavailable)

                List<OpenFileInfo> result;
                List<(string key, string fileName)> staleEntries;

                lock (_lock)
                {
                    // First, collect files that pass filters
                    result = new List<OpenFileInfo>();
                    var validKeys = new List<string>();
                    staleEntries = new List<(string, string)>();

                    foreach (var kvp in _openFiles)
                    {
                        // Staleness is checked for every entry regardless of user, so reading also
                        // removes other users' stale entries.
                        if (kvp.Value.LastSeen > cutoffTime)
                        {
                            // Only include if username matches (or if username is unknown)
                            if (currentUser == null || string.Equals(kvp.Value.Username, currentUser, StringComparison.OrdinalIgnoreCase))
                            {
                                result.Add(kvp.Value);
                            }
                        }
                        else
                        {
                            // Stale entry - mark for removal
                            validKeys.Add(kvp.Key);
                            // File names are kept so removals can be logged after the lock is
                            // released.
                            staleEntries.Add((kvp.Key, kvp.Value.FileName));
                        }
                    }

                    // Remove stale entries
                    foreach (var key in validKeys)
                    {
                        // Removal runs after the loop because a Dictionary cannot change while it
                        // is being enumerated.
                        _openFiles.Remove(key);
                    }
                } // end lock

                // Log removals and return results after lock is released
                foreach (var (key, fileName) in staleEntries)
                {
                    Log.Info($"Removed stale open file: {LogSanitizer.LogFileName(fileName)} (instance: {LogSanitizer.SanitizeToken(key)})");
                }

                Log.Debug($"Returning {result.Count} active open files" + (currentUser != null ? $" for user '{currentUser}'" : ""));
                foreach (var file in result)
                {
                    Log.Debug($"  → File: {LogSanitizer.LogFileName(file.FileName)} (instance: {LogSanitizer.SanitizeToken(file.InstanceId)}, filePath: {(!string.IsNullOrEmpty(file.FilePath) ? "OK" : "[EMPTY/NULL]")})");
                }

                // The list holds the same OpenFileInfo objects as the dictionary, so later
                // heartbeats can change them after return.
                return result;
            });
        }

        /// <summary>
        /// Removes open files that haven't been updated for a long time (> 3 hours).
        /// This is a cleanup operation to prevent memory leak from accumulating stale entries.
        /// Also enforces a maximum size limit to prevent unbounded growth.
        /// </summary>
        /// <returns>The number of stale entries removed</returns>
        internal static int CleanupStaleOpenFiles()
        {
            // Counts removals from both the capacity pass and the age pass.
            int removedCount = 0;
            var cutoffTime = DateTime.UtcNow.AddMinutes(-180); // 3 hour threshold

            lock (_lock)
            {
                // First, enforce size limit if exceeded
                const int maxEntries = 1000; // Maximum reasonable number of open files
                // Reaching 1000 entries trims to 750 by age, e.g. 1000 entries removes the 250
                // oldest.
                if (_openFiles.Count >= maxEntries)
                {
                    // Remove oldest entries until we're under 75% capacity
                    var targetSize = maxEntries * 3 / 4;
                    // Count is at least maxEntries here, so this is never negative.
                    var toRemove = _openFiles.Count - targetSize;

                    // Sort by LastSeen ascending (oldest first)
                    var oldest = _openFiles
                        .OrderBy(kvp => kvp.Value.LastSeen)
                        .Take(toRemove)
                        .Select(kvp => kvp.Key)
                        .ToList();

                    // Keys are materialized with ToList first, so removing them does not disturb
                    // enumeration.
                    foreach (var key in oldest)
                    {
                        _openFiles.Remove(key);
                        removedCount++;
                    }

                    // Reports the planned count, which equals the removed count because the keys
                    // are distinct.
                    Log.Warn($"Open files at capacity ({maxEntries}), removed {toRemove} oldest entries");
                }

                // Then remove stale entries based on age
                var staleKeys = _openFiles
                    .Where(kvp => kvp.Value.LastSeen < cutoffTime)
                    .Select(kvp => kvp.Key)
                    .ToList();

                // Keys older than the cutoff are collected first and removed afterwards for the
                // same enumeration reason.
                foreach (var key in staleKeys)
                {
                    _openFiles.Remove(key);
                    removedCount++;
                }
            }

            // Total removed; zero when nothing is over capacity or stale.
            return removedCount;
        }
    }
}
