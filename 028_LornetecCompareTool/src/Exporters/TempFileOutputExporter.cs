using System;
using System.Collections.Generic;
using Lornetec.Dms;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareTool.Exporters
{
    /// <summary>
    /// Output exporter that copies comparison files to Lornetec's temp directory.
    /// Returns file paths and unique identifiers that can be passed to external applications.
    /// This exporter is designed for export actions that need to hand files off to other
    /// applications (e.g., Outlook email attachments via macro).
    /// </summary>
    public class TempFileOutputExporter : IOutputExporter
    {
        static readonly ILog Log = LogManager.GetLogger(typeof(TempFileOutputExporter));

        private readonly ITempFileFactory _tempFileFactory;
        private readonly TempFileRegistry _tempFileRegistry;

        public TempFileOutputExporter(ITempFileFactory tempFileFactory, TempFileRegistry tempFileRegistry)
        {
            _tempFileFactory = tempFileFactory;
            _tempFileRegistry = tempFileRegistry;
        }

        /// <summary>
        /// ExporterId.TempFile identifier (18) to describe this exporter type.
        /// </summary>
        public ExporterId Id => ExporterId.TempFile;

        /// <summary>
        /// Label used in UI, but it should not be shown to the user.
        /// </summary>
        public string Label => "Temp File Export";

        /// <summary>
        /// Label for context menu item.
        /// </summary>
        public string RibbonLabel => "Export to Temp";

        /// <summary>
        /// Supported comparison file types for the exporter.
        /// </summary>
        public IList<string> SupportedExtensions =>
            new List<string>()
            {
                "pdf",
                "docx",
                "html",
                "xlsx",
                "pptx",
                "csv"
            };

        /// <summary>
        /// Whether to display an exporter icon/button in the Desktop toolbar.
        /// This exporter is context menu only.
        /// </summary>
        public bool IsIntegrationExporter => false;

        /// <summary>
        /// Multiple files can be exported with this exporter.
        /// </summary>
        public bool SupportsMultiple => true;

        /// <summary>
        /// Label shown in context menu.
        /// </summary>
        public string ActionLabel => RibbonLabel;

        /// <summary>
        /// The filepath character limit for the output exporter (using http and serialization) to handle.
        /// If a file path exceeds 255 characters causes some serialization error with a truncated string.
        /// </summary>
        public int FilePathMaxCharacterLimit => 255;

        /// <summary>
        /// Exports the given files by copying them to Lornetec's temp directory.
        /// </summary>
        /// <param name="files">Files to export.</param>
        /// <param name="options">Export options.</param>
        /// <returns>Export results containing file paths and UUIDs.</returns>
        public ExporterResult Export(ExportTarget[] files, ExporterOptions options = null)
        {
            // Null and empty input both return a failed result instead of throwing, so callers
            // never receive an empty success.
            if (files == null || files.Length == 0)
            {
                Log.Warn("TempFileOutputExporter called with no files");
                return new ExporterResult(Success: false, ResultMsg: "No files to export");
            }

            // Any failure in copying or registering ends the whole export with a failed result;
            // files already copied and registered before the failure stay in the temp directory
            // and the registry.
            try
            {
                // Session identifier used in log messages
                string parentDirName = $"OutlookReply_{DateTime.UtcNow:yyyyMMddHHmmss}_{Guid.NewGuid():N}";
                Log.Info($"TempFileOutputExporter: Starting export with session ID: {parentDirName}");

                var exportedPaths = new List<string>();
                var uuids = new List<string>();

                foreach (var file in files)
                {
                    var sourcePath = file.Source;
                    var exportName = file.ExportName;

                    Log.Info($"TempFileOutputExporter: Copying {sourcePath} with name '{exportName}'");

                    // Copy file to temp directory using the provided export name
                    var tempFile = _tempFileFactory.AsCopyOfExistingFile(sourcePath, exportName);

                    // Convert FilePath to string (which auto-normalizes slashes)
                    string normalizedPath = tempFile.FilePath.ToString();
                    // Paths and ids are added in the same loop, so index i of ExportedFilePaths
                    // and FileUuids always refers to the same file.
                    exportedPaths.Add(normalizedPath);

                    // Register file and get UUID for JavaScript
                    var uuid = _tempFileRegistry.RegisterFile(normalizedPath);
                    uuids.Add(uuid);

                    Log.Info($"TempFileOutputExporter: Copied to {tempFile.FilePath}, UUID: {uuid}");
                }

                // The count is taken from the paths list, which on this path always equals the
                // number of input files.
                var message = $"Exported {exportedPaths.Count} file(s) to temp directory (session: {parentDirName})";
                Log.Info($"TempFileOutputExporter: {message}");

                return new ExporterResult(Success: true, ResultMsg: message)
                {
                    ExportedFilePaths = exportedPaths.ToArray(),
                    FileUuids = uuids.ToArray()
                };
            }
            catch (Exception ex)
            {
                Log.Error($"TempFileOutputExporter: Failed to export files: {ex.Message}", ex);
                // Only the exception message goes into the status; the full exception is kept in
                // the log.
                return new ExporterResult(Success: false, ResultMsg: $"Failed to export files to temp: {ex.Message}");
            }
        }
    }
}
