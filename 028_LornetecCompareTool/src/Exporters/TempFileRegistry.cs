using System;
using System.Collections.Concurrent;
using System.IO;
using log4net;

namespace Lornetec.CompareTool.Exporters
{
    /// <summary>
    /// Registry for temp files that allows their contents to be retrieved by UUID.
    /// Files can be looked up by UUID and retrieved as base64.
    /// </summary>
    public class TempFileRegistry
    {
        static readonly ILog Log = LogManager.GetLogger(typeof(TempFileRegistry));
        /// <summary>
        /// Keys are GUIDs in "N" form; entries are only ever added, and a missing file is reported
        /// at lookup time instead of being removed.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _uuidToPath;

        public TempFileRegistry()
        {
            _uuidToPath = new ConcurrentDictionary<string, string>();
        }

        /// <summary>
        /// Registers a file and returns a UUID that can be used to retrieve it later.
        /// </summary>
        /// <param name="filePath">The full path to the file.</param>
        /// <returns>A UUID that can be used to retrieve the file.</returns>
        public string RegisterFile(string filePath)
        {
            // A fresh GUID is used as the key, so registering the same path again adds a second
            // entry and never replaces an earlier id.
            var uuid = Guid.NewGuid().ToString("N");
            _uuidToPath[uuid] = filePath;
            Log.Info($"TempFileRegistry: Registered {Path.GetFileName(filePath)} with UUID {uuid}");
            return uuid;
        }

        /// <summary>
        /// Gets the file path for a given UUID.
        /// </summary>
        /// <param name="uuid">The UUID to look up.</param>
        /// <returns>The file path, or null if not found.</returns>
        public string GetFilePath(string uuid)
        {
            // A null uuid makes TryGetValue throw ArgumentNullException; this method does not
            // catch it.
            if (!_uuidToPath.TryGetValue(uuid, out var filePath))
            {
                Log.Warn($"TempFileRegistry: UUID {uuid} not found in registry");
                return null;
            }
            return filePath;
        }

        /// <summary>
        /// Gets the file contents as a base64 string for a given UUID.
        /// </summary>
        /// <param name="uuid">The UUID to look up.</param>
        /// <returns>Base64-encoded file contents, or null if UUID not found or file doesn't exist.</returns>
        public string GetFileAsBase64(string uuid)
        {
            if (!_uuidToPath.TryGetValue(uuid, out var filePath))
            {
                Log.Warn($"TempFileRegistry: UUID {uuid} not found in registry");
                return null;
            }

            // The existence check and the read are separate steps, so a file deleted in between is
            // handled by the catch below, which also returns null.
            if (!File.Exists(filePath))
            {
                Log.Warn($"TempFileRegistry: File {filePath} for UUID {uuid} no longer exists");
                return null;
            }

            try
            {
                var bytes = File.ReadAllBytes(filePath);
                // Base64 output is about four thirds of the file size, e.g. a 3,000,000-byte file
                // becomes 4,000,000 characters, and the whole file is held in memory first.
                var base64 = Convert.ToBase64String(bytes);
                Log.Info($"TempFileRegistry: Returned {Path.GetFileName(filePath)} ({bytes.Length} bytes) as base64 for UUID {uuid}");
                return base64;
            }
            catch (Exception ex)
            {
                Log.Error($"TempFileRegistry: Failed to read file {filePath} for UUID {uuid}: {ex.Message}", ex);
                return null;
            }
        }

        /// <summary>
        /// Gets file information.
        /// </summary>
        /// <param name="uuid">The UUID to look up.</param>
        /// <returns>File info including UUID, name, size, and existence status.</returns>
        public TempFileInfo GetFileInfo(string uuid)
        {
            // Unlike the other lookups, a missing id or file returns null here without any log
            // entry.
            if (!_uuidToPath.TryGetValue(uuid, out var filePath))
            {
                return null;
            }

            var exists = File.Exists(filePath);
            if (!exists)
            {
                return null;
            }

            try
            {
                var fileInfo = new FileInfo(filePath);
                // Exists is always true in a returned object, because missing files return null
                // above.
                return new TempFileInfo
                {
                    Uuid = uuid,
                    FileName = Path.GetFileName(filePath),
                    FileSizeBytes = fileInfo.Length,
                    Exists = true
                };
            }
            catch (Exception ex)
            {
                Log.Error($"TempFileRegistry: Failed to get file info for UUID {uuid}: {ex.Message}", ex);
                return null;
            }
        }
    }

    /// <summary>
    /// File information returned by <see cref="TempFileRegistry.GetFileInfo"/>.
    /// </summary>
    public class TempFileInfo
    {
        public string Uuid { get; set; } = "";
        public string FileName { get; set; } = "";
        public long FileSizeBytes { get; set; }
        public bool Exists { get; set; }
    }
}
