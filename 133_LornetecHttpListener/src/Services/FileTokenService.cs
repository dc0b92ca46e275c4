using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using System.Threading.Tasks;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Logging;

namespace Lornetec.HttpListener.Services
{
    /// <summary>
    /// Secure file token service - maps secure tokens to file paths
    /// </summary>
    public class FileTokenService : IFileTokenService, IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        private readonly ConcurrentDictionary<string, FileTokenInfo> _tokens;
        private readonly string _tempDirectory;
        private readonly SmartTempFileManager _smartFileManager;
        private bool _disposed;

        public FileTokenService()
        {
            _tokens               = new ConcurrentDictionary<string, FileTokenInfo>();
            _tempDirectory        = Path.Combine(Path.GetTempPath(), "LornetecHttpUploads");
            Directory.CreateDirectory(_tempDirectory);
            
            // Initialize smart file manager
            var config            = SmartTempFileManager.Configuration.ForSmallFiles();
            _smartFileManager = new SmartTempFileManager(config, _tempDirectory);
            
            Log.Info($"FileTokenService initialized with temp directory: {_tempDirectory}");

            // Rebuild the in-memory token map from disk in the background so HTTP startup is not
            // blocked by a full directory scan. See DiscoverExistingTokensAsync().
            _ = Task.Run(() => DiscoverExistingTokensAsync());
        }

        /// <summary>
        /// Startup token discovery. Runs as a fire-and-forget task from the constructor so HTTP
        /// startup does not block on a directory scan; ResolveTokenToFilePathAsync handles
        /// not-yet-recovered tokens via the on-demand TryRecoverTokenFromDisk fallback, so a request
        /// that arrives before this task completes just falls through to the fallback path.
        /// </summary>
        private async Task DiscoverExistingTokensAsync()
        {
            try
            {
                // Small initial delay so the HTTP listener has time to bind before this background
                // task starts touching the disk; keeps startup-window log ordering intuitive.
                await Task.Delay(100);
                // Discovery runs on its own thread-pool task because DiscoverTokens is fully
                // synchronous directory I/O.
                await StartTokenDiscovery().ConfigureAwait(false);
                Log.Info("Token discovery completed successfully");
            }
            catch (Exception ex)
            {
                Log.Error("Token discovery failed during startup, continuing with empty token set", ex);
            }
        }

        /// <summary>
        /// Runs token discovery on a thread-pool thread
        /// </summary>
        private Task StartTokenDiscovery()
        {
            // RediscoverTokensAsync shares this path, so a manual rediscovery can overlap a
            // startup scan. Both write into the concurrent dictionary, and for the same token the
            // last write wins.
            return Task.Run(new Action(DiscoverTokens));
        }

        /// <summary>
        /// Discover existing tokens from disk after restart
        /// Scans the temp directory structure and rebuilds the in-memory token map
        /// </summary>
        private void DiscoverTokens()
        {
            try
            {
                Log.Info("Discovering existing tokens from disk...");
                
                if (!Directory.Exists(_tempDirectory))
                {
                    Log.Info("Temp directory doesn't exist, no tokens to discover");
                    return;
                }

                var directories = Directory.GetDirectories(_tempDirectory);
                int discovered  = 0;
                int errors      = 0;

                // A failure on one directory is counted and logged, and the scan moves on to the
                // rest.
                foreach (var tokenDir in directories)
                {
                    try
                    {
                        var token = Path.GetFileName(tokenDir);
                        
                        // Validate token format (should be 32-char hex string)
                        if (!IsValidTokenFormat(token))
                        {
                            Log.Warn($"Invalid token directory format, will be cleaned up: {LogSanitizer.LogFilePath(tokenDir)}");
                            try
                            {
                                // Directories whose names are not valid tokens can never be
                                // resolved, so they are deleted with their contents.
                                Directory.Delete(tokenDir, recursive: true);
                            }
                            catch (Exception cleanupEx)
                            {
                                Log.Error($"Failed to cleanup invalid token directory: {LogSanitizer.LogFilePath(tokenDir)}", cleanupEx);
                            }
                            continue;
                        }

                        var files = Directory.GetFiles(tokenDir);

                        if (files.Length == 0)
                        {
                            // Empty directory, cleanup
                            Log.Debug($"Empty token directory, cleaning up: {LogSanitizer.LogFilePath(tokenDir)}");
                            try
                            {
                                // Non-recursive on purpose: if a file appears between GetFiles and
                                // this call, Delete throws instead of removing it.
                                Directory.Delete(tokenDir);
                            }
                            catch (Exception cleanupEx)
                            {
                                Log.Warn($"Failed to cleanup empty token directory: {LogSanitizer.LogFilePath(tokenDir)}", cleanupEx);
                            }
                            continue;
                        }

                        if (files.Length > 1)
                        {
                            Log.Warn($"Multiple files in token directory, using first: {LogSanitizer.LogFilePath(tokenDir)}");
                        }

                        // Only one file per token directory is expected, because StoreFileAsync
                        // writes exactly one. If there are more, the first one Directory.GetFiles
                        // returns wins, and that order is not guaranteed.
                        var filePath = files.First();
                        var fileInfo = new FileInfo(filePath);

                        // The file can vanish between GetFiles and this check. Its token is
                        // skipped, not registered.
                        if (!fileInfo.Exists)
                        {
                            Log.Debug($"File doesn't exist, skipping token: {LogSanitizer.SanitizeToken(token)}");
                            continue;
                        }

                        // Security validation
                        var fullFilePath = Path.GetFullPath(filePath);
                        var fullTempPath = Path.GetFullPath(_tempDirectory);
                        // Same containment rule as in TryRecoverTokenFromDisk: the file's full
                        // path must begin with the temp root before its token is added to the map.
                        if (!fullFilePath.StartsWith(fullTempPath, StringComparison.OrdinalIgnoreCase))
                        {
                            Log.Error($"Security violation: file outside temp directory: {LogSanitizer.LogFilePath(filePath)}");
                            continue;
                        }

                        // Recreate token info
                        var expiry       = DateTime.UtcNow.AddDays(7);
                        // After a restart the expiry is always set to seven days from now, not
                        // from the file's creation. Each rediscovery therefore resets the TTL, and
                        // OriginalFileName becomes the name on disk (the sanitised name) rather
                        // than the name given at upload.
                        var tokenInfo    = new FileTokenInfo(filePath, fileInfo.Name, fileInfo.CreationTimeUtc, expiry, fileInfo.Length);

                        // Add to memory map
                        _tokens[token] = tokenInfo;
                        
                        // Register with smart file manager
                        var metadata = new ManagedFileMetadata(filePath, fileInfo.Name, fileInfo.CreationTimeUtc, expiry, fileInfo.Length);
                        _smartFileManager.RegisterFile(token, metadata);
                        
                        discovered++;
                        
                        Log.Debug($"Discovered token: {LogSanitizer.SanitizeToken(token)} -> {LogSanitizer.LogFileName(fileInfo.Name)} ({fileInfo.Length} bytes, created {fileInfo.CreationTimeUtc})");
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Error processing token directory: {LogSanitizer.LogFilePath(tokenDir)}", ex);
                        errors++;
                    }
                }

                Log.Info($"Token discovery completed: {discovered} tokens recovered, {errors} errors");
            }
            catch (Exception ex)
            {
                Log.Error("Error during token discovery", ex);
            }
        }

        /// <summary>
        /// Store file and return secure token
        /// </summary>
        public async Task<string> StoreFileAsync(Stream fileStream, string originalFileName)
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(FileTokenService));

            // A fresh Guid-based token gives each upload its own directory, so two uploads with
            // the same file name never overwrite each other.
            var token = GenerateSecureToken();
            // Only the base name is sanitised. The extension is kept exactly as it was given, and
            // is empty when the name has none.
            var sanitizedFileName = SanitizeFileName(Path.GetFileNameWithoutExtension(originalFileName));
            var originalExtension = Path.GetExtension(originalFileName);
            var finalFileName = sanitizedFileName + originalExtension;
            
            var tokenDirectory = Path.Combine(_tempDirectory, token);
            var tempFilePath = Path.Combine(tokenDirectory, finalFileName);

            Log.Debug($"Storing file with token {LogSanitizer.SanitizeToken(token)}: {LogSanitizer.LogFileName(originalFileName)} -> {LogSanitizer.LogFilePath(tempFilePath)}");

            try
            {
                // Create directory for this token
                Directory.CreateDirectory(tokenDirectory);

                long fileSize;
                using (var fileStreamOut = File.Create(tempFilePath))
                {
                    await fileStream.CopyToAsync(fileStreamOut);
                    // The length is read before the using block closes the stream. For example, a
                    // 10,240-byte upload records fileSize = 10240.
                    fileSize = fileStreamOut.Length;
                }

                // Store token info in memory only
                var creationTimeUtc = DateTime.UtcNow;
                var expiry          = creationTimeUtc.AddDays(7); // 7 day TTL for Lornetec processing
                
                var tokenInfo = new FileTokenInfo(tempFilePath, originalFileName, creationTimeUtc, expiry, fileSize);
                // The map entry is added only after the copy has finished and the stream is
                // closed. A concurrent resolve therefore never sees a partly written file through
                // the in-memory path.
                _tokens[token] = tokenInfo;
                
                // Register the file with the smart manager
                var metadata = new ManagedFileMetadata(tempFilePath, originalFileName, creationTimeUtc, expiry, fileSize);
                _smartFileManager.RegisterFile(token, metadata);

                Log.Info($"File stored successfully with token {LogSanitizer.SanitizeToken(token)}, size: {fileSize} bytes, path: {LogSanitizer.LogFilePath(tempFilePath)}");
                return token;
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to store file with token {LogSanitizer.SanitizeToken(token)}", ex);
                
                // Cleanup on failure
                try
                {
                    // The whole token directory is removed so that a half-written file is not
                    // later rediscovered as a valid token. The token was never added to _tokens if
                    // the copy failed.
                    if (Directory.Exists(tokenDirectory))
                        Directory.Delete(tokenDirectory, recursive: true);
                }
                catch (Exception cleanupEx)
                {
                    Log.Warn($"Failed to cleanup directory {tokenDirectory} after storage error", cleanupEx);
                }
                
                // Rethrows after cleanup, so callers see the original failure and never receive a
                // token for a file that does not exist.
                throw;
            }
        }

        /// <summary>Stores a UTF-8 text payload and returns an opaque token.</summary>
        public async Task<string> StoreTextAsync(string textContent, string fileName = "text.txt")
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(FileTokenService));

            // A null textContent throws here, before any file or directory is created.
            Log.Debug($"Storing text content as file: {LogSanitizer.LogFileName(fileName)} ({textContent.Length} characters)");
            
            // The text is encoded as UTF-8, and the stored file's size is its byte count, not the
            // character count. For example, "é" is 1 character but 2 bytes.
            var contentBytes = System.Text.Encoding.UTF8.GetBytes(textContent);
            using (var memoryStream = new MemoryStream(contentBytes))
            {
                return await StoreFileAsync(memoryStream, fileName);
            }
        }

        /// <summary>
        /// Resolve token to file path WITHOUT consuming access (one-time access removed)
        /// </summary>
        public async Task<string> ResolveTokenToFilePathAsync(string token)
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(FileTokenService));

            if (string.IsNullOrEmpty(token))
            {
                Log.Debug("ResolveTokenToFilePathAsync called with null/empty token");
                return null;
            }

            // Validate token format to prevent injection
            if (!IsValidTokenFormat(token))
            {
                Log.Warn($"Invalid token format rejected: {LogSanitizer.SanitizeToken(token)}");
                return null;
            }

            // First check in-memory tokens
            if (_tokens.TryGetValue(token, out var tokenInfo))
            {
                // Check if file still exists
                if (File.Exists(tokenInfo.FilePath))
                {
                    // Update last accessed time - DO NOT remove token (one-time access removed)
                    tokenInfo.LastAccessedAt = DateTime.UtcNow;
                    // Resolving a token never removes it. Any number of requests may read the same
                    // token until the file disappears or the smart manager removes it.
                    _smartFileManager.MarkFileAccessed(token);

                    Log.Debug($"Resolved token from memory: {LogSanitizer.SanitizeToken(token)} -> {LogSanitizer.LogFilePath(tokenInfo.FilePath)}");
                    return tokenInfo.FilePath;
                }
                else
                {
                    // File was deleted, remove token
                    Log.Warn($"Token in memory but file missing: {LogSanitizer.SanitizeToken(token)} -> {LogSanitizer.LogFilePath(tokenInfo.FilePath)}");
                    // The stale entry is dropped first and recovery from disk is still attempted
                    // below. If the directory still holds a different file, that file is picked up
                    // again.
                    _tokens.TryRemove(token, out _);
                    _smartFileManager.UnregisterFile(token);
                }
            }

            // Token not in memory - attempt recovery from disk
            // This handles cases like worker restarts, container moves, etc.
            var recoveredPath = await Task.Run(() => TryRecoverTokenFromDisk(token));
            if (recoveredPath != null)
            {
                Log.Info($"Successfully recovered token from disk: {LogSanitizer.SanitizeToken(token)} -> {LogSanitizer.LogFilePath(recoveredPath)}");
                return recoveredPath;
            }

            Log.Debug($"Token not found in memory or disk: {LogSanitizer.SanitizeToken(token)}");
            return null;
        }

        /// <summary>
        /// Get file content and metadata by token
        /// </summary>
        public async Task<(Stream FileStream, string OriginalFileName)?> RetrieveFileAsync(string token)
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(FileTokenService));

            var filePath = await ResolveTokenToFilePathAsync(token);
            if (filePath == null)
                return null;

            // ResolveTokenToFilePathAsync returned a non-null path, so the token has just been
            // found in memory or written back into _tokens by TryRecoverTokenFromDisk;
            // OriginalFileName is taken from that entry.
            var tokenInfo = _tokens[token]; // Already validated in ResolveTokenToFilePathAsync
            
            try
            {
                // The caller owns the returned stream and must dispose it. On failure no stream is
                // returned.
                var fileStream = File.OpenRead(filePath);
                return (fileStream, tokenInfo.OriginalFileName);
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to retrieve file for token {LogSanitizer.SanitizeToken(token)}: {LogSanitizer.LogFilePath(filePath)}", ex);
                return null;
            }
        }

        /// <summary>
        /// Get file content as a byte array by token
        /// </summary>
        public async Task<(byte[] FileBytes, string OriginalFileName)?> RetrieveFileBytesAsync(string token)
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(FileTokenService));
            
            var filePath = await ResolveTokenToFilePathAsync(token);
            if (filePath == null)
            {
                Log.Warn($"Failed to resolve token to file path: {LogSanitizer.SanitizeToken(token)}");
                return null;
            }

            // Check if file exists
            if (!File.Exists(filePath))
            {
                Log.Error($"File does not exist on disk for token {LogSanitizer.SanitizeToken(token)}: {LogSanitizer.LogFilePath(filePath)}");
                return null;
            }

            // The entry can be removed between resolving the path and this lookup, so a missing
            // entry is treated as not found instead of throwing.
            if (!_tokens.TryGetValue(token, out var tokenInfo))
            {
                Log.Debug($"Token not found during byte retrieval: {LogSanitizer.SanitizeToken(token)}");
                return null;
            }
            
            // This flag only marks the entry while its bytes are being read. It shows as "Locked"
            // in LogCurrentTokens, and the finally block always clears it, whether the read
            // succeeds or fails.
            tokenInfo.IsActivelyUsed = true;
            try
            {
                var fileBytes = await Task.Run(() => File.ReadAllBytes(filePath));
                Log.Debug($"Retrieved {fileBytes.Length} bytes for token {LogSanitizer.SanitizeToken(token)}");
                return (fileBytes, tokenInfo.OriginalFileName);
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to read file bytes for token {LogSanitizer.SanitizeToken(token)}: {LogSanitizer.LogFilePath(filePath)}", ex);
                return null;
            }
            finally
            {
                tokenInfo.IsActivelyUsed = false;
            }
        }

        /// <summary>
        /// Log all currently stored tokens with metadata
        /// </summary>
        public void LogCurrentTokens()
        {
            if (_disposed)
                return;

            var tokenCount = _tokens.Count;
            var storageStats = _smartFileManager.GetStats();
            var currentTime = DateTime.UtcNow;
            
            Log.Info("=== Token Status Report ===");
            Log.Info($"Total tokens: {tokenCount}");
            // Byte totals are shown in MB as well. For example, 5,242,880 bytes is 5.0 MB.
            Log.Info($"Total storage: {storageStats.TotalSizeBytes:N0} bytes ({storageStats.TotalSizeBytes / (1024.0 * 1024.0):F1} MB)");
            Log.Info($"Oldest file age: {storageStats.OldestFileAge.TotalDays:F1} days");
            Log.Info($"Least recently accessed: {storageStats.LeastRecentlyAccessedAge.TotalHours:F1} hours ago");

            if (tokenCount == 0)
            {
                Log.Info("No tokens currently stored");
                return;
            }

            // Sort tokens by last accessed time (most recent first)
            var sortedTokens = _tokens.ToList()
                .OrderByDescending(kvp => kvp.Value.LastAccessedAt)
                .ToList();

            for (int i = 0; i < sortedTokens.Count; i++)
            {
                var kvp      = sortedTokens[i];
                var token    = kvp.Key;
                var tokenInfo = kvp.Value;
                
                var exists   = File.Exists(tokenInfo.FilePath);
                var age      = currentTime - tokenInfo.CreatedAt;
                var lastUsed = currentTime - tokenInfo.LastAccessedAt;
                
                Log.Info($"[{i + 1:D2}] Token: {LogSanitizer.SanitizeToken(token)} | File: {LogSanitizer.LogFileName(tokenInfo.OriginalFileName)} | " +
                        $"Size: {tokenInfo.FileSize:N0}b | Exists: {exists} | " +
                        $"Age: {age.TotalHours:F1}h | LastAccess: {lastUsed.TotalMinutes:F1}m ago | " +
                        $"Locked: {tokenInfo.IsActivelyUsed}");
            }
            
            Log.Info("=== End Token Report ===");
        }
        
        /// <summary>
        /// Force rediscovery of tokens from disk (admin/debug endpoint)
        /// </summary>
        public Task RediscoverTokensAsync()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(FileTokenService));
                
            Log.Info("Manual token rediscovery triggered");
            return StartTokenDiscovery();
        }


        /// <summary>
        /// Cleanup expired tokens - now handled automatically by SmartTempFileManager
        /// </summary>
        public Task CleanupExpired()
        {
            // SmartTempFileManager handles TTL cleanup automatically
            // No manual cleanup needed
            return Task.CompletedTask;
        }

        /// <summary>
        /// Generate random token
        /// </summary>
        private static string GenerateSecureToken()
        {
            // Generate 32-char hex token
            return Guid.NewGuid().ToString("N").Replace("-", "").Replace("=", "");
        }

        /// <summary>
        /// Validate token format (strictly 32 hex characters only)
        /// </summary>
        private static bool IsValidTokenFormat(string token)
        {
            // Null, empty, or any length other than 32 is rejected before the character scan. A
            // "N"-format Guid is exactly 32 characters.
            if (string.IsNullOrEmpty(token) || token.Length != 32)
                return false;

            // Must be hex characters only for security
            return token.All(c => char.IsDigit(c) || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F'));
        }

        /// <summary>
        /// Attempt to recover a token from disk when not found in memory
        /// This handles cases where tokens are lost due to worker restarts, container moves, etc.
        /// </summary>
        private string TryRecoverTokenFromDisk(string token)
        {
            try
            {
                var tokenDir = Path.Combine(_tempDirectory, token);
                if (!Directory.Exists(tokenDir))
                    return null;

                var files = Directory.GetFiles(tokenDir);
                // Only the empty case is handled here. Any count of one or more falls through to
                // the files.First() below.
                switch (files.Length)
                {
                    case 0:
                    {
                        Log.Debug($"Empty token directory during recovery: {LogSanitizer.LogFilePath(tokenDir)}");
                        try
                        {
                            // This non-recursive Delete succeeds only on an empty directory. If a
                            // file arrives in the meantime it throws, and the exception is logged
                            // and ignored.
                            Directory.Delete(tokenDir);
                        }
                        catch (Exception cleanupEx)
                        {
                            Log.Warn($"Failed to cleanup empty token directory during recovery: {LogSanitizer.LogFilePath(tokenDir)}", cleanupEx);
                        }
                        return null;
                    }
                }

                // The one-file rule from StoreFileAsync applies here too. When several files
                // exist, the first one returned is used without a warning.
                var filePath = files.First();
                var fileInfo = new FileInfo(filePath);

                if (!fileInfo.Exists)
                {
                    return null;
                }

                // Security validation
                var fullFilePath = Path.GetFullPath(filePath);
                var fullTempPath = Path.GetFullPath(_tempDirectory);
                // A file path such as C:\Temp\LornetecHttpUploads\<token>\a.pdf passes only when,
                // after full normalisation, it begins with the temp root, compared without regard
                // to case. The token has already passed the 32-hex check, so the Path.Combine
                // above cannot carry ".." or a separator.
                if (!fullFilePath.StartsWith(fullTempPath, StringComparison.OrdinalIgnoreCase))
                {
                    Log.Error($"Security violation during recovery: file outside temp directory: {LogSanitizer.LogFilePath(filePath)}");
                    return null;
                }

                Log.Info($"Recovering token from disk: {LogSanitizer.SanitizeToken(token)} -> {LogSanitizer.LogFilePath(filePath)}");

                // Recreate token info with fresh expiry
                var now = DateTime.UtcNow;
                var expiry = now.AddDays(7);
                // LastAccessedAt is set to now so the newly recovered file counts as just used for
                // the smart manager and in the token report, and not as old as its creation time.
                var tokenInfo = new FileTokenInfo(filePath, fileInfo.Name, fileInfo.CreationTimeUtc, expiry, fileInfo.Length)
                {
                    LastAccessedAt = now
                };

                // Add back to memory map
                _tokens[token] = tokenInfo;

                // Re-register with smart file manager
                var metadata = new ManagedFileMetadata(filePath, fileInfo.Name, fileInfo.CreationTimeUtc, expiry, fileInfo.Length)
                {
                    LastAccessedAt = now
                };
                _smartFileManager.RegisterFile(token, metadata);

                return filePath;
            }
            catch (Exception ex)
            {
                Log.Error($"Error recovering token from disk: {LogSanitizer.SanitizeToken(token)}", ex);
                return null;
            }
        }

        /// <summary>
        /// Sanitize filename to prevent path traversal and issues
        /// </summary>
        private static string SanitizeFileName(string fileName)
        {
            // A null, empty or all-whitespace name gets the fixed name "unnamed", so the stored
            // file always has a base name.
            if (string.IsNullOrWhiteSpace(fileName))
                return "unnamed";

            // Security: Remove dangerous characters first
            fileName = fileName.Replace('?', '_').Replace('#', '_').Replace('%', '_');

            // Use FileName.ToWindowsFriendlyFilename() to remove unsafe characters and strip trailing dots
            var sanitized = FileNameExtensions.ToWindowsFriendlyFilename(FileName.Parse(fileName)).ToString();

            // Double-check for trailing dots after sanitization
            while (!string.IsNullOrEmpty(sanitized) && sanitized.EndsWith(".", StringComparison.Ordinal))
            {
                // Trailing dots are stripped because Windows silently drops them from file names,
                // which would make the stored name differ from the path that was recorded.
                sanitized = sanitized.TrimEnd('.');
                if (string.IsNullOrEmpty(sanitized))
                    return "unnamed";
            }

            // Ensure reasonable length
            if (sanitized.Length > 223)
                sanitized = sanitized.Substring(0, 223);

            return sanitized;
        }

        public void Dispose()
        {
            if (_disposed)
                return;

            Log.Info("Disposing FileTokenService");

            // Dispose smart file manager first (stops cleanup timer)
            _smartFileManager?.Dispose();

            // Token files are left on disk so DiscoverExistingTokensAsync() can rebuild the
            // in-memory map on next start.

            _disposed = true;
            // There is no finalizer here. This call only skips finalization for any derived types
            // that add one.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Token information stored in memory
        /// </summary>
        private sealed class FileTokenInfo
        {
            public string FilePath           { get; }
            public string OriginalFileName   { get; }
            public DateTime CreatedAt        { get; }
            public DateTime ExpiresAt        { get; }
            /// <summary>
            /// These are the only mutable members. They are written from request threads without
            /// locking.
            /// </summary>
            public DateTime LastAccessedAt   { get; set; }
            public long FileSize             { get; }
            public bool IsActivelyUsed       { get; set; }

            public FileTokenInfo(string filePath, string originalFileName, DateTime createdAt, DateTime expiresAt, long fileSize)
            {
                FilePath           = filePath;
                OriginalFileName   = originalFileName;
                CreatedAt          = createdAt;
                ExpiresAt          = expiresAt;
                // A new entry counts as last accessed at its creation time, until the first
                // resolve updates it.
                LastAccessedAt     = createdAt;
                FileSize           = fileSize;
                IsActivelyUsed     = false;
            }
        }
    }
}
