using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Logging;
using Directory = System.IO.Directory;

namespace Lornetec.HttpListener.CompareTool.Services;

/// <summary>
/// Service for managing token-based file uploads with simple disk persistence and automatic cleanup.
/// Stores uploaded files on disk and provides tokens for access to them.
/// </summary>
public class FileTokenService : IFileTokenService
{
    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(FileTokenService));
    private readonly ConcurrentDictionary<string, StoredFile> _storedFiles;
    private readonly string _tempDirectory;
    private readonly SmartTempFileManager _tempFileManager;
    private bool _disposed;

    /// <summary>
    /// Internal class to track stored file metadata.
    /// </summary>
    private sealed class StoredFile
    {
        public required string FilePath { get; init; }
        public required string OriginalFileName { get; set; }
        public required DateTime CreatedAt { get; set; }
        public required DateTime ExpiresAt { get; set; }
        public DateTime LastAccessedAt { get; set; }
        public required long Size { get; set; }
        public bool IsLocked { get; set; } = false;
    }

    /// <summary>
    /// Initialize the FileTokenService with simple disk-based storage and smart cleanup.
    /// </summary>
    public FileTokenService()
    {
        _storedFiles = new ConcurrentDictionary<string, StoredFile>();

        // Create temp directory under system temp
        _tempDirectory = Path.Combine(Path.GetTempPath(), "LornetecHttpUploads");
        Directory.CreateDirectory(_tempDirectory);

        // Initialize smart temp file manager with small file optimized settings
        var config = SmartTempFileManager.Configuration.ForSmallFiles();
        _tempFileManager = new SmartTempFileManager(config, _tempDirectory);
        Logger.Info($"FileTokenService initialized with temp directory: {_tempDirectory}");

        // Load existing tokens from disk - use Task.Run to avoid blocking startup
        _ = Task.Run(async () => {
            try {
                // The delay lets the constructor return before discovery starts; tokens requested
                // before discovery finishes are still found through on-demand recovery.
                await Task.Delay(100); // Small delay to let service initialize
                await DiscoverExistingTokensAsync().ConfigureAwait(false);
                Logger.Info("Token discovery completed successfully");
            } catch (Exception ex) {
                // Failures are caught here because the task is not awaited, so an exception would
                // otherwise go unobserved.
                Logger.Error("Token discovery failed during startup, continuing with empty token set", ex);
            }
        });
    }


    /// <summary>
    /// Store an uploaded file and return a secure access token.
    /// </summary>
    /// <param name="fileStream">Stream containing the uploaded file data</param>
    /// <param name="originalFileName">Original name of the uploaded file</param>
    /// <returns>Secure token for accessing the uploaded file</returns>
    public async Task<string> StoreFileAsync(Stream fileStream, string originalFileName)
    {
        if (_disposed)
            throw new ObjectDisposedException(nameof(FileTokenService));

        var token = GenerateSecureToken();

        // The base name and extension are split so that only the base is sanitized and cut to
        // length; the extension is appended unchanged, so the final name can exceed 223
        // characters.
        var sanitizedBaseFilename = SanitizeFilename(Path.GetFileNameWithoutExtension(originalFileName));
        var extension = Path.GetExtension(originalFileName);
        // Each token gets its own folder, so two uploads with the same name never collide;
        // discovery and recovery rely on one file per folder.
        var finalFilename = sanitizedBaseFilename + extension;

        // Create token-specific directory for this file
        var tokenDirectory = Path.Combine(_tempDirectory, token);

        // Write directly to disk using the original filename
        var filePath = Path.Combine(tokenDirectory, finalFilename);

        Logger.Debug($"Storing file with token {LogSanitizer.SanitizeToken(token)}: {LogSanitizer.LogFileName(originalFileName)} -> {LogSanitizer.LogFilePath(filePath)}");

        try
        {
            // Create token directory for this file
            Directory.CreateDirectory(tokenDirectory);

            // Write file directly to disk
            long fileLength;
            using (var diskStream = System.IO.File.Create(filePath))
            {
                // The source stream is copied from its current position; a caller that has already
                // read it must rewind it first or a shorter file is stored.
                await fileStream.CopyToAsync(diskStream);
                fileLength = diskStream.Length;
            }

            var createdAt = DateTime.UtcNow;
            // Uploads get a fixed seven-day lifetime from the moment of storing.
            var expiresAt = createdAt.AddDays(7);

            // Track file metadata with token-based naming
            var storedFile = new StoredFile
            {
                FilePath = filePath,
                OriginalFileName = originalFileName, // Keep original filename for display
                CreatedAt = createdAt,
                ExpiresAt = expiresAt,
                LastAccessedAt = createdAt,
                Size = fileLength
            };
            // The in-memory entry is added before registration with the temp file manager; if
            // registration throws, the catch deletes the folder but this entry stays, and it is
            // removed as stale on the next resolve because its file is gone.
            _storedFiles[token] = storedFile;

            // Register with SmartTempFileManager - we always have original filename and path
            var fileMetadata = new ManagedFileMetadata(
                filePath,
                originalFileName,
                createdAt,
                expiresAt,
                fileLength);
            _tempFileManager.RegisterFile(token, fileMetadata);

            Logger.Info($"File stored successfully with token {LogSanitizer.SanitizeToken(token)}, size: {fileLength} bytes, path: {LogSanitizer.LogFilePath(filePath)}");
            return token;
        }
        catch (Exception ex)
        {
            Logger.Error($"Failed to store file with token {LogSanitizer.SanitizeToken(token)}", ex);

            // Clean up token directory on error
            try {
                if (Directory.Exists(tokenDirectory)) {
                    // Recursive delete removes the partly written file together with its token
                    // folder so discovery will not pick it up later.
                    Directory.Delete(tokenDirectory, true);
                }
            } catch (Exception cleanupEx) {
                Logger.Warn($"Failed to cleanup directory {tokenDirectory} after storage error", cleanupEx);
            }

            // The original exception is rethrown after cleanup, so callers see the storage failure
            // rather than a token.
            throw;
        }
    }

    /// <summary>
    /// Store text content as a file and return a secure access token.
    /// </summary>
    /// <param name="textContent">Text content to store</param>
    /// <param name="fileName">Filename to use for the stored file</param>
    /// <returns>Secure token for accessing the uploaded text file</returns>
    public async Task<string> StoreTextAsync(string textContent, string fileName = "text.txt")
    {
        if (_disposed)
            throw new ObjectDisposedException(nameof(FileTokenService));

        Logger.Debug($"Storing text content as file: {LogSanitizer.LogFileName(fileName)} ({textContent.Length} characters)");

        // Convert text to stream using UTF-8 encoding
        using var textStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(textContent));
        // The caller's file name goes through the same sanitizing path as uploads; an empty or
        // whitespace base name becomes "unnamed".
        return await StoreFileAsync(textStream, fileName);
    }

    /// <summary>
    /// Retrieve a file by its secure access token.
    /// </summary>
    /// <param name="token">Secure access token</param>
    /// <returns>File stream and original filename if found, null otherwise</returns>
    public async Task<(Stream fileStream, string originalFileName)?> RetrieveFileAsync(string token)
    {
        if (_disposed)
            throw new ObjectDisposedException(nameof(FileTokenService));

        // Resolve token to file path (this handles memory and disk fallback)
        var filePath = await ResolveTokenToFilePathAsync(token);
        if (filePath == null)
        {
            return null; // Token not found or file missing
        }

        // Get original filename from the in-memory entry populated by resolution
        var storedFile = _storedFiles[token];
        try
        {
            // Return a FileStream that the caller should dispose
            var fileStream = System.IO.File.OpenRead(filePath);
            return (fileStream, storedFile.OriginalFileName);
        }
        catch (Exception ex)
        {
            Logger.Error($"Failed to retrieve file for token {LogSanitizer.SanitizeToken(token)}: {LogSanitizer.LogFilePath(filePath)}", ex);
            return null;
        }
    }

    /// <summary>
    /// Retrieve file content as bytes by token.
    /// </summary>
    /// <param name="token">The access token for the stored file</param>
    /// <returns>The file content and original filename, or null if not found</returns>
    public async Task<(byte[] content, string originalFileName)?> RetrieveFileBytesAsync(string token)
    {
        if (_disposed)
            throw new ObjectDisposedException(nameof(FileTokenService));

        // Resolve token to file path (this handles memory and disk fallback)
        var filePath = await ResolveTokenToFilePathAsync(token);
        if (filePath == null)
        {
            Logger.Warn($"Failed to resolve token to file path: {LogSanitizer.SanitizeToken(token)}");
            return null; // Token not found or file missing
        }

        // This repeats the existence check done during resolution because the file can be deleted
        // between the two calls.
        if (!System.IO.File.Exists(filePath))
        {
            Logger.Error($"File does not exist on disk for token {LogSanitizer.SanitizeToken(token)}: {LogSanitizer.LogFilePath(filePath)}");
            return null;
        }

        // Get original filename from memory
        if (!_storedFiles.TryGetValue(token, out var storedFile))
        {
            Logger.Debug($"Token not found during byte retrieval: {LogSanitizer.SanitizeToken(token)}");
            return null;
        }

        // Mark file as being accessed
        storedFile.IsLocked = true;

        try
        {
            var content = await Task.Run(() => System.IO.File.ReadAllBytes(filePath));
            Logger.Debug($"Retrieved {content.Length} bytes for token {LogSanitizer.SanitizeToken(token)}");
            return (content, storedFile.OriginalFileName);
        }
        catch (Exception ex)
        {
            Logger.Error($"Failed to read file bytes for token {LogSanitizer.SanitizeToken(token)}: {LogSanitizer.LogFilePath(filePath)}", ex);
            return null;
        }
        finally
        {
            // The flag is cleared in finally so a failed read does not leave the entry marked as
            // locked.
            storedFile.IsLocked = false;
        }
    }

    /// <summary>
    /// Logs a summary of currently stored files for debugging purposes.
    /// </summary>
    public void LogCurrentTokens()
    {
        if (_disposed)
            return;
        var tokenCount = _storedFiles.Count;
        var stats = _tempFileManager.GetStats();
        var now = DateTime.UtcNow;

        Logger.Info($"=== Token Status Report ===");
        Logger.Info($"Total tokens: {tokenCount}");
        Logger.Info($"Total storage: {stats.TotalSizeBytes:N0} bytes ({stats.TotalSizeBytes / 1024.0 / 1024.0:F1} MB)");
        Logger.Info($"Oldest file age: {stats.OldestFileAge.TotalDays:F1} days");
        Logger.Info($"Least recently accessed: {stats.LeastRecentlyAccessedAge.TotalHours:F1} hours ago");

        if (tokenCount == 0)
        {
            Logger.Info($"No tokens currently stored");
            return;
        }

        // A snapshot is taken first so the sort works over a fixed list while other threads keep
        // changing the map.
        var sortedTokens = _storedFiles.ToList()
            .OrderByDescending(kvp => kvp.Value.LastAccessedAt)
            .ToList();

        for (int i = 0; i < sortedTokens.Count; i++)
        {
            var kvp = sortedTokens[i];
            var token = kvp.Key;
            var storedFile = kvp.Value;
            var fileExists = System.IO.File.Exists(storedFile.FilePath);
            var age = now - storedFile.CreatedAt;
            var timeSinceAccess = now - storedFile.LastAccessedAt;

            Logger.Info($"[{i + 1:D2}] Token: {LogSanitizer.SanitizeToken(token)} | File: {LogSanitizer.LogFileName(storedFile.OriginalFileName)} | " +
                       $"Size: {storedFile.Size:N0}b | Exists: {fileExists} | " +
                       $"Age: {age.TotalHours:F1}h | LastAccess: {timeSinceAccess.TotalMinutes:F1}m ago | " +
                       $"Locked: {storedFile.IsLocked}");
        }
        Logger.Info($"=== End Token Report ===");
    }

    /// <summary>
    /// Manually trigger token rediscovery from disk.
    /// Useful for troubleshooting or recovery scenarios.
    /// </summary>
    public Task RediscoverTokensAsync()
    {
        if (_disposed)
            throw new ObjectDisposedException(nameof(FileTokenService));

        Logger.Info("Manual token rediscovery triggered");
        return DiscoverExistingTokensAsync();
    }

    /// <summary>
    /// No-op; expired files are cleaned up by the temp file manager.
    /// </summary>
    public Task CleanupExpired()
    {
        // Smart cleanup is now handled by SmartTempFileManager
        return Task.CompletedTask;
    }

    /// <summary>
    /// Generate a random token for file access.
    /// </summary>
    /// <returns>32-character hex token</returns>
    private static string GenerateSecureToken()
    {
        // The "N" format is already 32 hex digits with no hyphens or padding, so the two Replace
        // calls change nothing; the result always passes IsValidTokenFormat.
        return Guid.NewGuid().ToString("N").Replace("-", "").Replace("=", "");
    }

    /// <summary>
    /// Discover and load existing tokens from disk after service restart.
    /// </summary>
    private Task DiscoverExistingTokensAsync()
    {
        return Task.Run(() =>
        {
            try
            {
                Logger.Info("Discovering existing tokens from disk...");

                if (!Directory.Exists(_tempDirectory))
                {
                    Logger.Info($"Temp directory doesn't exist, no tokens to discover");
                    return;
                }

                var tokenDirs = Directory.GetDirectories(_tempDirectory);
                var discoveredTokens = 0;
                var errorCount = 0;

                foreach (var tokenDir in tokenDirs)
                {
                    try
                    {
                        var token = Path.GetFileName(tokenDir);

                        // Validate token format
                        if (!IsValidTokenFormat(token))
                        {
                            Logger.Warn($"Invalid token directory format, will be cleaned up: {LogSanitizer.LogFilePath(tokenDir)}");
                            try
                            {
                                Directory.Delete(tokenDir, true);
                            }
                            catch (Exception cleanupEx)
                            {
                                Logger.Error($"Failed to cleanup invalid token directory: {LogSanitizer.LogFilePath(tokenDir)}", cleanupEx);
                            }
                            continue;
                        }

                        var files = Directory.GetFiles(tokenDir);
                        if (files.Length == 0)
                        {
                            Logger.Debug($"Empty token directory, cleaning up: {LogSanitizer.LogFilePath(tokenDir)}");
                            // Cleanup empty directories
                            try
                            {
                                // The non-recursive delete only removes a folder that is still
                                // empty, so a file written into it after the listing makes this
                                // fail and get logged instead of lost.
                                Directory.Delete(tokenDir);
                            }
                            catch (Exception cleanupEx)
                            {
                                Logger.Warn($"Failed to cleanup empty token directory: {LogSanitizer.LogFilePath(tokenDir)}", cleanupEx);
                            }

                            continue;
                        }

                        if (files.Length > 1)
                        {
                            // Only one file per token folder is expected; with several, the one
                            // taken depends on the order Directory.GetFiles returns.
                            Logger.Warn($"Multiple files in token directory, using first: {LogSanitizer.LogFilePath(tokenDir)}");
                        }

                        var filePath = files[0];
                        var fileInfo = new FileInfo(filePath);

                        if (!fileInfo.Exists)
                        {
                            Logger.Debug($"File doesn't exist, skipping token: {LogSanitizer.SanitizeToken(token)}");
                            continue;
                        }

                        // Security check: ensure file is within temp directory
                        var fullPath = Path.GetFullPath(filePath);
                        var tempPath = Path.GetFullPath(_tempDirectory);
                        // The prefix test compares paths case-insensitively; a sibling folder
                        // whose name starts with the temp folder's name would also pass it.
                        if (!fullPath.StartsWith(tempPath, StringComparison.OrdinalIgnoreCase))
                        {
                            Logger.Error($"Security violation: file outside temp directory: {LogSanitizer.LogFilePath(filePath)}");
                            continue;
                        }

                        // Recreate tracking info using disk-based metadata
                        var now = DateTime.UtcNow;
                        var storedFile = new StoredFile
                        {
                            FilePath = filePath,
                            OriginalFileName = fileInfo.Name, // Use actual filename from disk
                            CreatedAt = fileInfo.CreationTimeUtc,
                            ExpiresAt = now.AddDays(7),
                            LastAccessedAt = fileInfo.CreationTimeUtc,
                            Size = fileInfo.Length
                        };

                        _storedFiles[token] = storedFile;

                        // Register with SmartTempFileManager
                        var fileMetadata = new ManagedFileMetadata(
                            filePath,
                            fileInfo.Name, // Use actual filename from disk
                            fileInfo.CreationTimeUtc,
                            now.AddDays(7),
                            fileInfo.Length);
                        _tempFileManager.RegisterFile(token, fileMetadata);

                        discoveredTokens++;

                        Logger.Debug($"Discovered token: {LogSanitizer.SanitizeToken(token)} -> {LogSanitizer.LogFileName(fileInfo.Name)} ({fileInfo.Length} bytes, created {fileInfo.CreationTimeUtc})");
                    }
                    catch (Exception ex)
                    {
                        Logger.Error($"Error processing token directory: {LogSanitizer.LogFilePath(tokenDir)}", ex);
                        errorCount++;
                    }
                }

                Logger.Info($"Token discovery completed: {discoveredTokens} tokens recovered, {errorCount} errors");
            }
            catch (Exception ex)
            {
                Logger.Error("Error during token discovery", ex);
            }
        });
    }

    /// <summary>
    /// Validate that a token has the correct format.
    /// </summary>
    private static bool IsValidTokenFormat(string? token)
    {
        // Only 32-character hex names are accepted, which is exactly what GenerateSecureToken
        // produces, so any other folder under the temp directory is treated as foreign and deleted
        // during discovery.
        if (string.IsNullOrEmpty(token) || token.Length != 32)
            return false;

        // Check if it's a valid hex string (GUID without hyphens)
        return token.All(c => char.IsDigit(c) || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F'));
    }

    /// <summary>
    /// Manual file recovery function using filesystem-driven single-file-per-directory structure.
    /// Looks up the file in the token's directory on disk and re-registers it in memory.
    /// </summary>
    private string? FileSystemDrivenFileRecovery(string token)
    {
        try
        {
            // Find the token directory
            var tokenDir = Path.Combine(_tempDirectory, token);
            if (!Directory.Exists(tokenDir))
            {
                return null;
            }

            // Get files in the token directory (one file is stored per directory)
            var files = Directory.GetFiles(tokenDir);

            // Handle empty directory
            if (files.Length == 0)
            {
                Logger.Debug($"Empty token directory during recovery: {LogSanitizer.LogFilePath(tokenDir)}");
                // Cleanup empty directory
                try
                {
                    Directory.Delete(tokenDir);
                }
                catch (Exception cleanupEx)
                {
                    Logger.Warn($"Failed to cleanup empty token directory during recovery: {LogSanitizer.LogFilePath(tokenDir)}", cleanupEx);
                }
                return null;
            }

            var filePath = files[0];

            // Verify the file actually exists and get its info
            var fileInfo = new FileInfo(filePath);
            if (!fileInfo.Exists)
            {
                return null;
            }

            // Security check: ensure file is within temp directory
            var fullPath = Path.GetFullPath(filePath);
            var tempPath = Path.GetFullPath(_tempDirectory);
            if (!fullPath.StartsWith(tempPath, StringComparison.OrdinalIgnoreCase))
            {
                Logger.Error($"Security violation during recovery: file outside temp directory: {LogSanitizer.LogFilePath(filePath)}");
                return null;
            }

            Logger.Info($"Recovering token from disk: {LogSanitizer.SanitizeToken(token)} -> {LogSanitizer.LogFilePath(filePath)}");

            // Re-add to the tracking dictionary
            var now = DateTime.UtcNow;

            // For recovered files, we always have the filename from disk
            // User filenames are already stored directly with actual names when uploaded
            var storedFile = new StoredFile
            {
                FilePath = filePath,
                OriginalFileName = fileInfo.Name, // Actual filename from disk
                CreatedAt = fileInfo.CreationTimeUtc,
                ExpiresAt = now.AddDays(7),
                Size = fileInfo.Length
            };

            // Set recovery-specific state
            storedFile.LastAccessedAt = now;

            _storedFiles[token] = storedFile;

            // Also register with SmartTempFileManager
            var fileMetadata = new ManagedFileMetadata(
                filePath,
                fileInfo.Name, // Use actual filename from disk
                fileInfo.CreationTimeUtc,
                now.AddDays(7),
                fileInfo.Length);
            // The manager's copy is given the same access time as the in-memory entry so a
            // just-recovered file is not the first one evicted.
            fileMetadata.LastAccessedAt = now;
            _tempFileManager.RegisterFile(token, fileMetadata);

            return filePath;
        }
        catch (Exception ex)
        {
            Logger.Error($"Error recovering token from disk: {LogSanitizer.SanitizeToken(token)}", ex);
            return null;
        }
    }

    /// <summary>
    /// Resolves a storage token to its physical file path, recovering from disk if needed.
    /// </summary>
    public async Task<string?> ResolveTokenToFilePathAsync(string token)
    {
        if (_disposed)
            throw new ObjectDisposedException(nameof(FileTokenService));
        if (string.IsNullOrEmpty(token))
        {
            Logger.Debug("ResolveTokenToFilePathAsync called with null/empty token");
            return null;
        }

        // Validate token format before attempting recovery
        if (!IsValidTokenFormat(token))
        {
            Logger.Warn($"Invalid token format rejected: {LogSanitizer.SanitizeToken(token)}");
            return null;
        }

        // First check if we have this token in memory
        if (_storedFiles.TryGetValue(token, out var storedFile))
        {
            // Verify file still exists on disk
            if (System.IO.File.Exists(storedFile.FilePath))
            {
                // Update access time for LRU
                storedFile.LastAccessedAt = DateTime.UtcNow;
                // Both the local entry and the temp file manager are touched so the two keep the
                // same access order.
                _tempFileManager.MarkFileAccessed(token);
                Logger.Debug($"Resolved token from memory: {LogSanitizer.SanitizeToken(token)} -> {LogSanitizer.LogFilePath(storedFile.FilePath)}");
                return storedFile.FilePath;
            }
            else
            {
                Logger.Warn($"Token in memory but file missing: {LogSanitizer.SanitizeToken(token)} -> {LogSanitizer.LogFilePath(storedFile.FilePath)}");
                // Remove stale token
                _storedFiles.TryRemove(token, out _);
                // Unregistering keeps the temp file manager from tracking a token whose file is
                // gone.
                _tempFileManager.UnregisterFile(token);
            }
        }

        // Token not in memory - try to recover from file system using safe method
        // This handles the case where the file exists on disk but FileTokenService lost its memory
        var filePath = await Task.Run(() => FileSystemDrivenFileRecovery(token));
        if (filePath != null)
        {
            Logger.Info($"Successfully recovered token from disk: {LogSanitizer.SanitizeToken(token)} -> {LogSanitizer.LogFilePath(filePath)}");
            return filePath;
        }

        Logger.Debug($"Token not found in memory or disk: {LogSanitizer.SanitizeToken(token)}");
        return null;
    }

    /// <summary>
    /// Sanitizes a filename for use in the filesystem, converting it to a Windows-friendly name and trimming trailing dots.
    /// </summary>
    /// <param name="fileName">The original filename to sanitize</param>
    /// <returns>A filesystem-safe filename</returns>
    private static string SanitizeFilename(string fileName)
    {
        if (string.IsNullOrWhiteSpace(fileName))
            return "unnamed";

        // First replace URL special characters that could cause path issues
        // Keep this simple - preserve most characters except those that are truly problematic for filesystems
        fileName = fileName
            .Replace('?', '_')
            .Replace('#', '_')
            .Replace('%', '_');

        // Convert to a Windows-friendly filename
        var sanitized = FileName.Parse(fileName).ToWindowsFriendlyFilename().ToString();
        
        // Remove trailing dots which can cause issues on Windows
        while (!string.IsNullOrEmpty(sanitized) && sanitized.EndsWith(".", StringComparison.Ordinal))
        {
            sanitized = sanitized.TrimEnd('.');
            // Names made only of dots, such as "...", become empty here and fall back to
            // "unnamed".
            if (string.IsNullOrEmpty(sanitized))
                return "unnamed"; // Fallback if we end up with empty string
        }

        // Ensure reasonable length (leave room for path)
        const int maxFileNameLength = 223; // 255 - some buffer for path length
        // A 300-character base name is cut to its first 223 characters.
        if (sanitized.Length > maxFileNameLength)
        {
            sanitized = sanitized.Substring(0, maxFileNameLength);
        }

        return sanitized;
    }

    /// <summary>
    /// Dispose the service and clean up resources.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
            return;

        Logger.Info("Disposing FileTokenService");

        // Dispose of SmartTempFileManager (exception safe)
        _tempFileManager?.Dispose();

        // The flag is set only after the manager is disposed, so a throw there leaves the service
        // usable and a later Dispose retries.
        _disposed = true;
        GC.SuppressFinalize(this);
    }
}
