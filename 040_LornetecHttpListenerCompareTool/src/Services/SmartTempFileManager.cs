using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using System.IO;

namespace Lornetec.HttpListener.CompareTool.Services;

/// <summary>
/// Smart cleanup manager for temp files that uses LRU and age limits.
/// BEST PRACTICE: Files are cleaned up by access patterns, not just time.
/// </summary>
    public class SmartTempFileManager : IDisposable
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(SmartTempFileManager));
    
    /// <summary>
    /// Track files and their last access times for LRU eviction.
    /// </summary>
    protected readonly ConcurrentDictionary<string, ManagedFileMetadata> TrackedFiles = new();

    /// <summary>
    /// Configuration for smart cleanup behavior.
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// Maximum number of files to keep in storage (LRU limit).
        /// </summary>
        public int MaxRetainedFiles { get; set; } = 50;
        
        /// <summary>
        /// File count threshold that triggers cleanup.
        /// </summary>
        public int CleanupTriggerCount { get; set; } = 75;
        
        /// <summary>
        /// Maximum storage size in bytes before emergency cleanup.
        /// </summary>
        public long MaxStorageBytes { get; set; } = 1_073_741_824; // 1GB
        
        /// <summary>
        /// Age limit for any file (hard limit).
        /// </summary>
        public TimeSpan MaxFileAge { get; set; } = TimeSpan.FromDays(7);
        
        /// <summary>
        /// Age limit for unused files (soft limit).
        /// </summary>
        public TimeSpan UnusedFileAge { get; set; } = TimeSpan.FromDays(1);
        
        /// <summary>
        /// How often to run background cleanup check.
        /// </summary>
        public TimeSpan? CleanupInterval { get; set; } = TimeSpan.FromHours(1);
        
        /// <summary>
        /// Create configuration optimized for small files.
        /// </summary>
        public static Configuration ForSmallFiles() => new()
        {
            MaxRetainedFiles = 50,
            CleanupTriggerCount = 75,
            MaxStorageBytes = 1_073_741_824, // 1GB
            MaxFileAge = TimeSpan.FromDays(7),
            UnusedFileAge = TimeSpan.FromDays(1),
            CleanupInterval = TimeSpan.FromHours(1)
        };
        
        /// <summary>
        /// Create configuration optimized for large files.
        /// </summary>
        public static Configuration ForLargeFiles() => new()
        {
            MaxRetainedFiles = 10,
            CleanupTriggerCount = 15,
            MaxStorageBytes = 2_147_483_648, // 2GB
            MaxFileAge = TimeSpan.FromDays(7),
            UnusedFileAge = TimeSpan.FromDays(1),
            CleanupInterval = TimeSpan.FromHours(1)
        };
    }

    /// <summary>
    /// Statistics about current storage state.
    /// </summary>
    public class ManagerStats
    {
        public int TotalFiles { get; init; }
        public long TotalSizeBytes { get; init; }
        public TimeSpan OldestFileAge { get; init; }
        public TimeSpan LeastRecentlyAccessedAge { get; init; }
    }

    protected readonly Configuration Config;
    protected readonly string StorageDirectory;
    protected readonly Timer? CleanupTimer;
    private bool _disposed;

    public SmartTempFileManager(Configuration config, string storageDirectory)
    {
        // The config object is referenced, not copied. Later changes to its properties affect
        // subsequent cleanups.
        Config = config ?? throw new ArgumentNullException(nameof(config));
        StorageDirectory = storageDirectory ?? throw new ArgumentNullException(nameof(storageDirectory));
        
        Directory.CreateDirectory(StorageDirectory);
        
        Logger.Info($"SmartTempFileManager initialized: {StorageDirectory}");
        Logger.Info($"Config: MaxRetained={config.MaxRetainedFiles}, Trigger={config.CleanupTriggerCount}, " +
                    $"MaxAge={config.MaxFileAge.TotalDays}d, Storage={config.MaxStorageBytes / (1024*1024)}MB");
        
        // The first run happens one full interval after construction, not immediately. A null or
        // non-positive interval disables the background timer.
        if (config.CleanupInterval.HasValue && config.CleanupInterval.Value > TimeSpan.Zero)
        {
            // Schedule periodic cleanup
            CleanupTimer = new Timer(_ =>
            {
                try
                {
                    // The timer callback blocks a pool thread until the cleanup finishes.
                    // Exceptions are caught so they do not escape the callback.
                    SmartCleanup().GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                    Logger.Error("Error during scheduled cleanup", ex);
                }
            }, null, config.CleanupInterval.Value, config.CleanupInterval.Value);
        }
    }

    /// <summary>
    /// Register a new file with metadata.
    /// </summary>
    public void RegisterFile(string fileId, ManagedFileMetadata metadata)
    {
        if (_disposed) throw new ObjectDisposedException(nameof(SmartTempFileManager));
        
        // An existing ID is overwritten without cleaning up the previous file.
        TrackedFiles[fileId] = metadata;
        Logger.Debug($"Registered file: {fileId} -> {metadata.OriginalFileName} ({metadata.FileSizeBytes} bytes)");
        
        // Check if cleanup is needed after adding new file
        _ = Task.Run(SmartCleanupIfNeeded);
    }

    /// <summary>
    /// Mark a file as accessed (for LRU tracking).
    /// </summary>
    public void MarkFileAccessed(string fileId)
    {
        if (_disposed) throw new ObjectDisposedException(nameof(SmartTempFileManager));
        
        if (TrackedFiles.TryGetValue(fileId, out var metadata))
        {
            metadata.LastAccessedAt = DateTime.UtcNow;
            Logger.Debug($"File accessed: {fileId}");
        }
    }

    /// <summary>
    /// Get current file path for a file ID.
    /// </summary>
    public string? ResolveFilePath(string fileId)
    {
        if (_disposed) throw new ObjectDisposedException(nameof(SmartTempFileManager));
        
        if (TrackedFiles.TryGetValue(fileId, out var metadata))
        {
            // Verify file still exists
            if (File.Exists(metadata.FilePath))
            {
                // Resolving counts as an access, so it protects the file from LRU and the
                // unused-age limit.
                metadata.LastAccessedAt = DateTime.UtcNow; // Mark as accessed
                return metadata.FilePath;
            }
            else
            {
                // File is missing - untrack it
                Logger.Warn($"File tracked but missing: {fileId} -> {metadata.FilePath}");
                // A file that is missing on disk is untracked and reported as null rather than
                // raising an error.
                TrackedFiles.TryRemove(fileId, out _);
            }
        }
        return null;
    }

    /// <summary>
    /// Remove a file from tracking (for explicit cleanup).
    /// </summary>
    public bool UnregisterFile(string fileId)
    {
        // This only stops tracking. The file on disk is left in place.
        return TrackedFiles.TryRemove(fileId, out _);
    }

    /// <summary>
    /// Get cleanup statistics.
    /// </summary>
    public ManagerStats GetStats()
    {
        var now = DateTime.UtcNow;
        var files = TrackedFiles.Values.ToList();
        
        return new ManagerStats
        {
            TotalFiles = files.Count,
            TotalSizeBytes = files.Sum(f => f.FileSizeBytes),
            OldestFileAge = files.Any() ? files.Max(f => now - f.CreatedAt) : TimeSpan.Zero,
            LeastRecentlyAccessedAge = files.Any() ? files.Max(f => now - f.LastAccessedAt) : TimeSpan.Zero
        };
    }

    /// <summary>
    /// Perform smart cleanup using LRU and age limits.
    /// </summary>
    protected async Task SmartCleanup()
    {
        if (_disposed) return;
        
        var fileCount = TrackedFiles.Count;
        Logger.Debug($"Smart cleanup check: {fileCount} files (trigger at {Config.CleanupTriggerCount})");
        
        // Only cleanup if we're over the trigger threshold, or files exceed the age or storage limits
        var overTrigger = fileCount > Config.CleanupTriggerCount;
        if (!overTrigger
            && GetTotalStorageSize() <= Config.MaxStorageBytes
            && !TrackedFiles.Values.Any(f => ShouldCleanupFileByTime(f, DateTime.UtcNow)))
        {
            Logger.Debug($"File count ({fileCount}) below trigger ({Config.CleanupTriggerCount}), no cleanup needed");
            return;
        }
        
        Logger.Info($"Smart cleanup triggered: {fileCount} files, target: {Config.MaxRetainedFiles}");
        
        // Strategy 1: LRU (Least Recently Used) - Keep most recently accessed files
        var filesToKeep = new HashSet<string>(
            TrackedFiles
                .OrderByDescending(kvp => kvp.Value.LastAccessedAt)
                .Take(overTrigger ? Config.MaxRetainedFiles : int.MaxValue)
                .Select(kvp => kvp.Key)
        );
        
        // Strategy 2: Remove files by age (hard limits)
        var now = DateTime.UtcNow;
        // Files inside the kept set can still be removed here if they exceed MaxFileAge or
        // UnusedFileAge. So a pass can leave fewer than MaxRetainedFiles. For example, with 80
        // files and 5 stale among the newest 50, 35 are removed.
        var expiredFiles = new HashSet<string>(
            TrackedFiles
                .Where(kvp => ShouldCleanupFileByTime(kvp.Value, now))
                .Select(kvp => kvp.Key)
        );
        
        // Combine strategies: Cleanup files that are either expired OR least recently used
        var filesToCleanup = TrackedFiles
            .Where(kvp => !filesToKeep.Contains(kvp.Key) || expiredFiles.Contains(kvp.Key))
            .OrderBy(kvp => kvp.Value.LastAccessedAt) // Oldest access first
            .ToList();
        
        var cleanupCount = 0;
        var errorCount = 0;
        
        foreach (var kvp in filesToCleanup)
        {
            try
            {
                // CleanupFile catches its own exceptions, so this counter also counts files whose
                // deletion failed and which stay tracked.
                await Task.Run(() => CleanupFile(kvp.Key, kvp.Value));
                cleanupCount++;
            }
            catch (Exception ex)
            {
                Logger.Error($"Error cleaning up file {kvp.Key}", ex);
                errorCount++;
            }
        }
        
        // Strategy 3: Storage size emergency cleanup
        if (GetTotalStorageSize() > Config.MaxStorageBytes)
        {
            Logger.Warn($"Storage size still exceeds {Config.MaxStorageBytes} bytes after smart cleanup, performing additional cleanup");
            // This is a single extra pass of at most 10 files, taken by oldest access. The size is
            // not checked again afterwards.
            await ForceCleanupOldest(10); // Remove additional 10 oldest files
        }
        
        Logger.Info($"Smart cleanup completed: removed {cleanupCount} files, {errorCount} errors, {TrackedFiles.Count} remaining");
    }
    
    /// <summary>
    /// Check if smart cleanup should be triggered.
    /// </summary>
    protected Task SmartCleanupIfNeeded()
    {
        // This check uses >= while SmartCleanup itself requires >. At exactly the trigger count
        // the call returns without removing anything.
        if (TrackedFiles.Count >= Config.CleanupTriggerCount)
        {
            return SmartCleanup();
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Check if a file should be cleaned up based on time-based criteria.
    /// </summary>
    protected bool ShouldCleanupFileByTime(ManagedFileMetadata file, DateTime now)
    {
        // Locked files never expire by age, but they can still fall outside the LRU keep set.
        if (file.IsLocked) return false;
        
        // Hard age limit
        if (now - file.CreatedAt > Config.MaxFileAge)
            return true;
        
        // Soft age limit for unused files
        if (now - file.LastAccessedAt > Config.UnusedFileAge)
            return true;
        
        return false;
    }

    /// <summary>
    /// Get total storage size of all tracked files.
    /// </summary>
    protected long GetTotalStorageSize()
    {
        return TrackedFiles.Values.Sum(f => f.FileSizeBytes);
    }

    /// <summary>
    /// Force cleanup of oldest N files (emergency cleanup).
    /// </summary>
    protected async Task ForceCleanupOldest(int count)
    {
        Logger.Warn($"Forcing cleanup of {count} oldest files due to storage limits");
        
        var oldestFiles = TrackedFiles
            .OrderBy(kvp => kvp.Value.LastAccessedAt)
            .Take(count)
            .ToList();
            
        foreach (var kvp in oldestFiles)
        {
            await Task.Run(() => CleanupFile(kvp.Key, kvp.Value));
        }
    }

    /// <summary>
    /// Clean up a single file and remove from tracking.
    /// </summary>
    protected virtual void CleanupFile(string fileId, ManagedFileMetadata metadata)
    {
        try
        {
            // This deletes the whole directory that contains the file, including anything else in
            // it. Each managed file is expected to live in its own directory.
            var fileDirectory = Path.GetDirectoryName(metadata.FilePath);
            
            if (!string.IsNullOrEmpty(fileDirectory) && Directory.Exists(fileDirectory))
            {
                Directory.Delete(fileDirectory, recursive: true);
                Logger.Debug($"Deleted file directory: {fileDirectory}");
            }
            else if (File.Exists(metadata.FilePath))
            {
                File.Delete(metadata.FilePath);
                Logger.Debug($"Deleted file: {metadata.FilePath}");
            }
            
            // The entry is untracked only after deletion succeeds. A failed delete leaves it
            // tracked, so the next pass retries it.
            TrackedFiles.TryRemove(fileId, out _);
        }
        catch (Exception ex)
        {
            Logger.Error($"Failed to cleanup file {fileId}: {metadata.FilePath}", ex);
        }
    }

    /// <summary>
    /// Dispose the cleanup manager and stop background tasks.
    /// </summary>
    public void Dispose()
    {
        if (_disposed) return;
        
        Logger.Info("Disposing SmartTempFileManager");
        
        // The timer is disposed first so that a scheduled run cannot start during the final
        // cleanup.
        CleanupTimer?.Dispose();
        
        // Force final cleanup
        try
        {
            // This runs before _disposed is set, because SmartCleanup returns immediately once
            // disposed. The call waits up to 10 seconds, then Dispose continues while the cleanup
            // may still be running.
            SmartCleanup().Wait(TimeSpan.FromSeconds(10));
        }
        catch (Exception ex)
        {
            Logger.Error("Error during final cleanup", ex);
        }
        
        _disposed = true;
        GC.SuppressFinalize(this);
    }
}
