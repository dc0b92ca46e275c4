using System;
using System.IO;
using log4net;
using Lornetec.HttpListener.CompareTool.Services;

namespace Lornetec.CompareTool.BackgroundWorker.Core
{
    /// <summary>
    /// Singleton service that tracks embedded files from the comparison app and manages their cleanup.
    /// </summary>
    public sealed class EmbeddedFileTracker : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(EmbeddedFileTracker));
        /// <summary>
        /// Lazy gives a single, thread-safe instance that is created on first use.
        /// </summary>
        private static readonly Lazy<EmbeddedFileTracker> _instance = new Lazy<EmbeddedFileTracker>(() => new EmbeddedFileTracker());
        private readonly SmartTempFileManager _tempFileManager;
        private bool _disposed;

        /// <summary>
        /// Gets the singleton instance of the EmbeddedFileTracker.
        /// </summary>
        public static EmbeddedFileTracker Instance => _instance.Value;

        /// <summary>
        /// Initializes the EmbeddedFileTracker with default configuration.
        /// </summary>
        private EmbeddedFileTracker()
        {
            // Uses the same "ElraVanFiles" folder name that FileDataParser passes to
            // TempFileFactory.
            var tempPath = Path.Combine(Path.GetTempPath(), "ElraVanFiles");
            var config = SmartTempFileManager.Configuration.ForLargeFiles();
            
            _tempFileManager = new SmartTempFileManager(config, tempPath);
            
            _log.Info("EmbeddedFileTracker initialized for comparison file management");
        }

        /// <summary>
        /// Registers a temporary file that was created for embedded data.
        /// </summary>
        public void RegisterFile(string fileId, string filePath, string originalFileName, long fileSizeBytes)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);

            var now = DateTime.UtcNow;
            // The creation and expiry times share one timestamp, so a file's lifetime is exactly
            // seven days.
            var metadata = new ManagedFileMetadata(
                filePath: filePath,
                originalFileName: originalFileName,
                createdAt: now,
                expiresAt: now.AddDays(7), // 7-day expiration
                fileSizeBytes: fileSizeBytes
            );

            _tempFileManager.RegisterFile(fileId, metadata);
            _log.Debug($"Registered embedded file: {fileId} -> {originalFileName} ({fileSizeBytes} bytes)");
        }

        /// <summary>
        /// Marks a file as accessed to update LRU tracking and extend cache lifetime.
        /// </summary>
        /// <param name="fileId">The file ID to mark as accessed.</param>
        public void MarkFileAccessed(string fileId)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            _tempFileManager.MarkFileAccessed(fileId);
        }

        /// <summary>
        /// Resolves a file ID to its actual file path, if known.
        /// </summary>
        /// <param name="fileId">The file ID to resolve.</param>
        /// <returns>The actual file path, or null if not found.</returns>
        public string? ResolveFilePath(string fileId)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            return _tempFileManager.ResolveFilePath(fileId);
        }

        /// <summary>
        /// Checks if a file path is tracked by this service.
        /// </summary>
        /// <param name="filePath">The file path to check.</param>
        /// <returns>True if the file is tracked; false otherwise.</returns>
        public bool IsTrackedFile(string? filePath)
        {
            // Returns false instead of throwing after disposal, so callers can probe paths at any
            // time.
            if (_disposed || string.IsNullOrEmpty(filePath))
            {
                return false;
            }

            var fileId = ExtractFileIdFromPath(filePath);
            
            if (string.IsNullOrEmpty(fileId))
            {
                return false;
            }

            return _tempFileManager.ResolveFilePath(fileId) != null;
        }

        /// <summary>
        /// The file id is the name of the file's parent folder, matching how FileDataParser derives
        /// ids. A path with no directory or an invalid format gives null.
        /// </summary>
        private static string? ExtractFileIdFromPath(string path)
        {
            try
            {
                var directory = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(directory))
                {
                    return Path.GetFileName(directory);
                }
            }
            catch
            {
                // Invalid path format
            }
            return null;
        }

        /// <summary>
        /// Gets statistics about tracked embedded files.
        /// </summary>
        /// <returns>Current statistics about file tracking and disk usage.</returns>
        public SmartTempFileManager.ManagerStats GetStats()
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            return _tempFileManager.GetStats();
        }

        /// <summary>
        /// Disposes the EmbeddedFileTracker and cleans up resources.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _log.Info("Disposing EmbeddedFileTracker");
            // The flag is set only after the manager is disposed, so if Dispose throws, a later
            // call will retry it.
            _tempFileManager?.Dispose();
            _disposed = true;
            GC.SuppressFinalize(this);
        }
    }
}
