using System;
using System.IO;
using System.Threading.Tasks;
using Lornetec.CompareTool.ComparisonDisplay.Services;
using Lornetec.CompareTool.Exporters.FileGeneration;
using Lornetec.ComparisonData.Reporting;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.Exporters.ChangesReport
{
    /// <summary>
    /// Resolves the ideal-format (ComparisonData 2.0) changes JSON that every
    /// file-generation consumer reads.
    /// </summary>
    /// <remarks>
    /// The primary source is the WebHost's ideal viewer cache
    /// (<see cref="IIdealDataService.TryGetViewerIdealDataPath"/>); when the
    /// comparison is not cached there, an ideal-data file next to the
    /// ChangeList is used, and otherwise the conversion from the ChangeList
    /// is delegated to the WebHost.
    /// </remarks>
    internal static class ChangeListIdealData
    {
        /// <summary>
        /// The ideal data contract version a request's ChangeList format
        /// implies: '.legacy' is Classic (ComparisonData 1.0); everything
        /// else is Modern (2.0).
        /// </summary>
        public static ReportViewType ViewTypeFor(ComparisonDataFormat dataFormat)
        {
            return dataFormat == Lornetec.CompareTool.ComparisonDisplay.Services.ComparisonDataFormat.Legacy
                ? ReportViewType.SideBySide
                : ReportViewType.Inline;
        }

        /// <summary>
        /// The unfiltered (raw) ChangeList for a request, preferring the explicit
        /// ChangeList path over the attribution fallback.
        /// </summary>
        public static FilePath RawChangeList(FileGenerationRequest request)
        {
            // ChangelistJson takes precedence, and ChangesJson is used only when ChangelistJson is
            // null. If both are null, the result is null, which ReadAsync rejects when nothing is
            // cached.
            return request.Files.ChangelistJson ?? request.Files.ChangesJson;
        }

        /// <summary>
        /// The viewer <see cref="ComparisonDataFormat"/> implied by a request's
        /// file paths, for conversions/regeneration that run outside a live
        /// viewer session. Precedence: explicit part paths (a request carries one
        /// or none), then the document extensions. Unknown defaults to Docx.
        /// </summary>
        public static ComparisonDataFormat DataFormat(FileGenerationRequest request)
        {
            AvailableFiles files = request.Files;
            // The order matters because the first non-null part path wins. A request that carried
            // both a PPTX and an XLSX redline would be treated as Pptx.
            if (files.RedlinePptx != null) return Lornetec.CompareTool.ComparisonDisplay.Services.ComparisonDataFormat.Pptx;
            if (files.RedlineXlsx != null) return Lornetec.CompareTool.ComparisonDisplay.Services.ComparisonDataFormat.Xlsx;
            if (files.Scrollmap != null || files.SideBySidePdf != null) return Lornetec.CompareTool.ComparisonDisplay.Services.ComparisonDataFormat.Legacy;

            // The original file takes precedence over the revised file. When both are missing, the
            // empty path matches neither extension and the method falls through to Docx.
            string path = (files.OriginalFile ?? files.RevisedFile)?.ToString() ?? string.Empty;
            if (path.EndsWith(".pptx", StringComparison.OrdinalIgnoreCase)) return Lornetec.CompareTool.ComparisonDisplay.Services.ComparisonDataFormat.Pptx;
            if (path.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase)) return Lornetec.CompareTool.ComparisonDisplay.Services.ComparisonDataFormat.Xlsx;
            return Lornetec.CompareTool.ComparisonDisplay.Services.ComparisonDataFormat.Docx;
        }

        private static string ReadSharedText(string path)
        {
            // FileShare.ReadWrite allows the file to be read while another process, such as the
            // WebHost, still holds it open for writing.
            using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var streamReader = new StreamReader(fileStream))
            {
                return streamReader.ReadToEnd();
            }
        }

        /// <summary>
        /// Reads the ideal-format JSON for a comparison from the WebHost
        /// viewer cache, converting from the request's ChangeList when the
        /// comparison is not cached there.
        /// </summary>
        public static async Task<string> ReadAsync(
            IIdealDataService idealDataService,
            ComparisonId comparisonId,
            FilePath changeListPath,
            ComparisonDataFormat dataFormat,
            string purpose)
        {
            string idealPath = idealDataService.TryGetViewerIdealDataPath(comparisonId.Value);

            // A null or empty path means the comparison is not in the viewer cache. A cached path
            // returned by the service is read without an existence check.
            if (string.IsNullOrEmpty(idealPath))
            {
                // Every fallback depends on a real ChangeList file on disk, so the method fails
                // early here before any file name is built or any conversion is requested.
                if (changeListPath == null || !System.IO.File.Exists(changeListPath.ToString()))
                {
                    throw new InvalidOperationException(
                        $"No changes data for comparison {comparisonId.Value}; cannot generate {purpose}.");
                }

                // Conversions persist next to the source ChangeList, so exports
                // and later loads reuse one canonical artifact.
                string cachedPath = Path.Combine(
                    Path.GetDirectoryName(changeListPath.ToString()) ?? string.Empty, 
                    "ideal-changes-data.json");

                // An existing ideal-changes-data.json is reused without checking that it is newer
                // than the ChangeList, so an outdated file would still be read.
                if (File.Exists(cachedPath))
                {
                    idealPath = cachedPath;
                }
                else
                {
                    // Delegate conversion to the ideal-data owner: the WebHost.
                    idealPath = await idealDataService
                        .TryConvertToIdealFormatAsync(changeListPath.ToString(), dataFormat)
                        .ConfigureAwait(false);
                }

                // This covers both a conversion that returned no path and one that returned a path
                // to a file that does not exist.
                if (string.IsNullOrEmpty(idealPath) || !System.IO.File.Exists(idealPath))
                {
                    throw new InvalidOperationException(
                        $"Could not obtain ideal-format changes data for comparison {comparisonId.Value}; " +
                        $"cannot generate {purpose}.");
                }
            }

            return ReadSharedText(idealPath);
        }
    }
}
