using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.Exporters.FileGeneration;
using Lornetec.Dms.Local;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareTool.Exporters.Finalization
{
    /// <summary>
    /// Finalizes export files by renaming them to user-chosen names and writing metadata to original files.
    /// </summary>
    public class ExportFileFinalizer
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ExportFileFinalizer));

        private readonly ITempFileFactory _tempFileFactory;
        private readonly IRunnersService _runnersService;

        public ExportFileFinalizer(
            ITempFileFactory tempFileFactory,
            IRunnersService runnersService)
        {
            _tempFileFactory = tempFileFactory;
            _runnersService = runnersService;
        }

        /// <summary>
        /// Finalizes an export file by writing metadata and renaming to user-chosen filename.
        /// </summary>
        /// <param name="resultPath">The generated file path.</param>
        /// <param name="targetFileName">The user-chosen filename (without path).</param>
        /// <param name="comparisonMetadata">Metadata about the comparison.</param>
        /// <param name="availableFiles">List of available input files.</param>
        /// <returns>The final file path with the user-chosen name.</returns>
        public async Task<FilePath> FinalizeAsync(
            FilePath resultPath,
            FileName targetFileName,
            ComparisonMetadata comparisonMetadata,
            AvailableFiles availableFiles)
        {
            // Validate inputs - fail fast with clear errors
            ArgumentNullException.ThrowIfNull(resultPath);
            // Both arguments are required; comparisonMetadata and availableFiles may be null, and
            // a null comparisonMetadata only skips the metadata step.
            ArgumentNullException.ThrowIfNull(targetFileName);

            Log.Debug($"Finalizing export - resultPath: {resultPath}, targetFileName: {targetFileName}");

            // Step 1: Write metadata to OOXML files
            if (resultPath.IsOoxmlFile() && comparisonMetadata?.ComparisonId != null)
            {
                Log.Debug($"Writing OOXML metadata to: {resultPath}");
                // Metadata is written before the copy so that the renamed file already carries it;
                // writing afterwards would stamp the temp original, not the returned file.
                await WriteMetadataAsync(comparisonMetadata, availableFiles, resultPath).ConfigureAwait(false);
            }

            // Step 2: Rename to user-chosen filename
            var finalFilePath = RenameToTargetFileName(resultPath, targetFileName);
            Log.Debug($"Finalization complete - final path: {finalFilePath}");

            return finalFilePath;
        }

        /// <summary>
        /// Writes metadata to OOXML output file.
        /// </summary>
        private async Task WriteMetadataAsync(
            ComparisonMetadata comparisonMetadata,
            AvailableFiles availableFiles,
            FilePath resultFilePath)
        {
            // Repeats the caller's check because this method dereferences ComparisonId with the
            // null-forgiving operator below.
            if (comparisonMetadata.ComparisonId == null)
            {
                Log.Warn("Cannot write metadata: ComparisonId is null");
                return;
            }

            // With no known input path, the display name falls back to the literal "Original" or
            // "Revised" so the request always has a name.
            var originalInputFile = new LocalInputFile(availableFiles.OriginalFile?.ToString() ?? "Original");
            var revisedInputFile = new LocalInputFile(availableFiles.RevisedFile?.ToString() ?? "Revised");
            // A missing input path falls back to the result file itself, so the request never
            // carries a null path while input files are present.
            var originalFilePath = availableFiles.OriginalFile ?? resultFilePath;
            var revisedFilePath = availableFiles.RevisedFile ?? resultFilePath;

            // Without input files, display names replace the path-based names and both paths are
            // cleared, so no file path is sent for the inputs.
            if (!comparisonMetadata.HasInputFiles)
            {
                originalInputFile = new LocalInputFile(comparisonMetadata.OriginalDisplayName?.ToString() ?? "Original");
                revisedInputFile = new LocalInputFile(comparisonMetadata.RevisedDisplayName?.ToString() ?? "Revised");
                originalFilePath = null;
                revisedFilePath = null;
            }

            var request = AnnotateMetadataRequest.Create(
                comparisonMetadata.ComparisonId!,
                GetDesktopVersion(),
                originalInputFile,
                originalFilePath,
                revisedInputFile,
                revisedFilePath,
                resultFilePath);

            // Any failure of the runner is logged and swallowed; the export still continues to the
            // rename step without metadata.
            try
            {
                await _runnersService.RunAsync<AnnotateMetadataResponse>(request)
                    .ConfigureAwait(false);
                Log.Info($"Successfully wrote metadata to {resultFilePath}");
            }
            catch (Exception ex)
            {
                // Don't rethrow - metadata failure shouldn't prevent file generation
                Log.Info($"Writing metadata failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns the input unchanged when the name already matches; otherwise the result is
        /// copied, not moved, so the generated file stays in place.
        /// </summary>
        private FilePath RenameToTargetFileName(FilePath resultPath, FileName targetFileName)
        {
            // If result path already has the target name, return as-is
            if (resultPath.Name != null && resultPath.Name.Equals(targetFileName))
            {
                return resultPath;
            }

            // Copy the result to a new temp file using the user-chosen filename,
            // shortening the name so the full path stays within the path length limit
            var approxDirectoryLength = _tempFileFactory.GetApproxDirectoryLength();
            const int MaxFilePathLength = 260;
            const int TempFileExtraLength = 20;
            // Worked example: with an approximate directory length of 120, 260 - 120 - 20 leaves
            // 120 characters for the file name.
            var maxFileNameLength = MaxFilePathLength - approxDirectoryLength - TempFileExtraLength;
            // Floor of 30 keeps a usable name when the directory is very long, even if the full
            // path then passes 260.
            maxFileNameLength = Math.Max(30, maxFileNameLength);

            var finalFileName = targetFileName.TrimToLength(maxFileNameLength);

            return
                _tempFileFactory.AsCopyOfExistingFile(resultPath, finalFileName).FilePath ??
                throw new InvalidOperationException("AsCopyOfExistingFile returned null FilePath");
        }

        /// <summary>
        /// Gets the desktop version from the executing assembly
        /// </summary>
        private static string GetDesktopVersion()
        {
            try
            {
                // Version can be null, so "unknown" is returned rather than an empty value.
                return Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "unknown";
            }
            catch
            {
                return "unknown";
            }
        }
    }
}
