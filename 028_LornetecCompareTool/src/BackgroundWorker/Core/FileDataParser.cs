using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using log4net;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Base64;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.BackgroundWorker.Core
{
    /// <summary>
    /// Handles parsing of file data from HTTP request parameters, including both temp files and embedded base64 data.
    /// </summary>
    internal static class FileDataParser
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(FileDataParser));

        /// <summary>
        /// Parses file paths and embedded file data from query parameters, returning a normalized path list.
        /// </summary>
        /// <param name="queryParams">The HTTP query parameters.</param>
        /// <param name="probeNetworkPaths">Whether to probe network paths when normalizing paths.</param>
        /// <returns>Immutable list of file paths ready for processing.</returns>
        public static ImmutableList<string> ParseFileList(NameValueCollection queryParams, bool probeNetworkPaths = false)
        {
            var filePaths = new System.Collections.Generic.List<string>();
            
            var tempFiles = queryParams.GetValues("files");
            if (tempFiles != null)
            {
                // Apply normalization to each path
                filePaths.AddRange(tempFiles.Select(f => IpcPathNormalizer.Normalize(f, probeNetworkPaths)));
            }
            
            var fileDataList = queryParams.GetValues("filedata");
            var fileNamesList = queryParams.GetValues("filename");
            
            if (fileDataList != null && fileNamesList != null)
            {
                // Data and name values are paired by position. Any unmatched extras are ignored,
                // and items that fail to decode are skipped without error.
                var processingCount = Math.Min(fileDataList.Length, fileNamesList.Length);
                for (int i = 0; i < processingCount; i++) // NOSONAR index loop needed to keep parallel arrays aligned
                {
                    var tempFilePath = CreateTempFileFromEmbeddedData(fileDataList[i], fileNamesList[i]);
                    if (tempFilePath != null)
                    {
                        filePaths.Add(tempFilePath);
                    }
                }
            }

            return filePaths.AsImmutableList();
        }

        /// <summary>
        /// Parses a single embedded file parameter (&lt;prefix&gt;data + &lt;prefix&gt;name).
        /// </summary>
        /// <param name="queryParams">The HTTP query parameters.</param>
        /// <param name="prefix">The parameter prefix.</param>
        /// <returns>The file path to use, or null if no valid file is specified.</returns>
        public static string? ParseFileParameter(NameValueCollection queryParams, string prefix)
        {
            var embeddedData = queryParams[prefix + "data"];
            var embeddedName = queryParams[prefix + "name"];
            
            if (embeddedData != null && embeddedName != null)
            {
                return CreateTempFileFromEmbeddedData(embeddedData, embeddedName);
            }
            
            return null;
        }
        
        /// <summary>
        /// Creates a temporary file from base64 embedded data.
        /// </summary>
        /// <param name="encodedData">The base64 encoded file data.</param>
        /// <param name="fileName">The original filename.</param>
        /// <returns>Path to the created temporary file, or null if processing failed.</returns>
        public static string? CreateTempFileFromEmbeddedData(string encodedData, string fileName)
        {
            try
            {
                // Only the "base64:" prefix is accepted. The log shows at most the first 50
                // characters so that large payloads are not written out.
                if (!encodedData.StartsWith("base64:", StringComparison.Ordinal))
                {
                    _log.Warn($"Unsupported embedded data format for {fileName}: {encodedData[..Math.Min(50, encodedData.Length)]}...");
                    return null;
                }
                
                // Four base64 characters hold three bytes. For example, 1,000 characters after the
                // prefix estimate to 750 bytes. Checking before decoding avoids allocating for
                // oversized payloads.
                var estimatedSize = ((encodedData.Length - "base64:".Length) * 3) / 4;
                
                const long MaxFileSize = 100_000_000; // 100MB
                if (estimatedSize > MaxFileSize)
                {
                    _log.Error($"Embedded file too large: {fileName} (~{estimatedSize:N0} bytes, max {MaxFileSize:N0})");
                    return null;
                }
                
                var fileBytes = UrlSafeBase64.Decode(encodedData);
                
                // Checked again after decoding, because the estimate ignores padding and the exact
                // decoded length.
                if (fileBytes.Length > MaxFileSize)
                {
                    _log.Error($"Embedded file exceeds size limit: {fileName} ({fileBytes.Length:N0} bytes)");
                    return null;
                }
                
                // Only the last part of the name is kept, so a supplied name cannot place the file
                // outside the temp folder. Names that are empty, "." or ".." are rejected.
                var leafFileName = Path.GetFileName(fileName);
                if (string.IsNullOrWhiteSpace(leafFileName) || leafFileName == "." || leafFileName == "..")
                {
                    _log.Warn($"Invalid embedded file name: {fileName}");
                    return null;
                }
                
                var desktopTempDir = TempFileFactory.ForCustomDir("ElraVanFiles");
                FilePath createdTempFile = desktopTempDir.FromBytes(leafFileName, fileBytes).FilePath;
                
                _log.Info($"Created temp file from base64 embedded data: {fileName} -> {createdTempFile} ({fileBytes.Length:N0} bytes)");
                
                var fileId = ExtractFileIdFromPath(createdTempFile);
                // Registration happens after the file exists. If it throws, the catch below
                // returns null even though the file has already been written.
                EmbeddedFileTracker.Instance.RegisterFile(fileId, createdTempFile, fileName, fileBytes.Length);
                
                return createdTempFile;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to create temp file from embedded data for " + fileName, ex);
                return null;
            }
        }
        
        /// <summary>
        /// Extracts a file ID from a file path, using the directory name if available.
        /// </summary>
        /// <param name="filePath">The full file path.</param>
        /// <returns>A file ID string.</returns>
        private static string ExtractFileIdFromPath(string filePath)
        {
            var directory = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(directory))
            {
                return Path.GetFileName(directory);
            }
            
            // Fallback for a path with no directory. The encoded text is cut to at most 32
            // characters, or to the path length if that is shorter.
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(filePath))
                .Replace("/", "_").Replace("+", "-")[..Math.Min(32, filePath.Length)];
        }
    }
}
