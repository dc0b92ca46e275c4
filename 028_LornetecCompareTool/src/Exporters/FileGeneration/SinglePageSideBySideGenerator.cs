using System.IO;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.Core;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Files;
using FilePath = Lornetec.Utilities.NetStandard.Files.FilePath;

namespace Lornetec.CompareTool.Exporters.FileGeneration
{
    /// <summary>
    ///     Generates single-page side-by-side PDF files from ICU changelist JSON and original PDF files.
    /// </summary>
    /// <remarks>
    ///     This generator requires an (engine) changelist JSON and the original PDF files that were compared.
    ///     It converts Word documents to PDF as needed and then asks the compare runner
    ///     to generate a single-page side-by-side comparison view.
    /// </remarks>
    public class SinglePageSideBySideGenerator(IRunnersService runnersService) : IFileGenerator
    {
        private readonly IRunnersService _runnersService = runnersService;
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(SinglePageSideBySideGenerator));

        /// <inheritdoc />
        public string GeneratorName => "Single-Page Side-by-Side Generator";

        /// <inheritdoc />
        public ISet<ArtifactIdentifiers> CanProduce =>
            new HashSet<ArtifactIdentifiers>
            {
                ArtifactIdentifiers.SideBySideSingle
            };

        /// <inheritdoc />
        public bool CanGenerate(FileGenerationRequest request)
        {
            // Any exception during the checks is logged and reported as false, so a caller only
            // ever gets a yes or no and never a throw from this method.
            try
            {
                // Check if this generator can produce the requested file type
                if (request == null)
                {
                    log.Debug("SinglePageSideBySideGenerator.CanGenerate: Request is null");
                    return false;
                }

                // CanProduce builds a new set on each read, so this check always compares against
                // the single SideBySideSingle entry.
                if (!CanProduce.Contains(request.RequestedFileType))
                {
                    log.Debug(
                        $"SinglePageSideBySideGenerator.CanGenerate: Cannot produce '{request.RequestedFileType}' (not in capability set)"
                    );
                    return false;
                }

                log.Debug(
                    $"SinglePageSideBySideGenerator.CanGenerate: Can produce '{request.RequestedFileType}', checking detailed requirements..."
                );

                // Check if we have the required inputs:
                // - engine changelist JSON
                // - right-hand PDF file for the original comparison
                // - comparison metadata
                if (request.Files == null || request.Comparison == null)
                {
                    log.Debug("SinglePageSideBySideGenerator.CanGenerate: Files or Comparison is null");
                    return false;
                }

                // Only presence is checked here; whether the revised file or changes JSON exist on
                // disk is left to the conversion and the runner.
                var hasChangelist = request.Files.ChangesJson != null;
                var hasRightFile = request.Files.RevisedFile != null;
                var hasComparisonId = request.Comparison.ComparisonId != null;

                // All three inputs are required; the original left-hand file is not needed because
                // the runner works from the changelist and the revised PDF alone.
                var result = hasChangelist && hasRightFile && hasComparisonId;

                log.Debug(
                    $"SinglePageSideBySideGenerator.CanGenerate: " +
                    $"hasChangelist={hasChangelist}, hasRightFile={hasRightFile}, " +
                    $"hasComparisonId={hasComparisonId}, result={result}"
                );

                return result;
            }
            catch (Exception ex)
            {
                log.Error($"SinglePageSideBySideGenerator.CanGenerate failed for {request?.RequestedFileType}: {ex.Message}", ex);
                return false;
            }
        }

        /// <inheritdoc />
        public async Task<FilePath> GenerateAsync(FileGenerationRequest request)
        {
            // Repeats the full capability check so a direct call without CanGenerate still fails
            // early with InvalidOperationException.
            if (!CanGenerate(request))
            {
                throw new InvalidOperationException($"Cannot generate {request.RequestedFileType} with available inputs");
            }

            log.Info($"Generating single-page side-by-side PDF for comparison {request.Comparison.ComparisonId}");

            try
            {
                // Convert Word files to PDF if needed
                var conversionId = Utilities.NetStandard.ComparisonId.Create();
                // A fresh comparison id is created for the conversion, so the conversion runs
                // under its own id rather than the comparison's id.
                var pdfFile = await ConvertToPdfIfNeeded(request.Files.RevisedFile, request.Files.RevisedPdf, "revised", conversionId, request).ConfigureAwait(false);

                // Generate single-page side-by-side
                // Route through CompareRunner
                var runnerRequest = new ExportComparisonSingleDocumentRequest(request.Comparison.ComparisonId)
                {
                    ChangesFile = request.Files.ChangesJson,
                    OriginalRightFile = pdfFile,
                    IncludeCoverPageOption = request.Options.IncludeCoverPage
                };

                log.Debug($"Creating single-page side-by-side request: " +
                         $"ChangesFile={request.Files.ChangesJson}, " +
                         $"RightFile={pdfFile}");

                // The runner's response is not checked for null here; any failure ends up in the
                // catch below.
                var response = await _runnersService.RunAsync<ExportComparisonSingleDocumentResponse>(runnerRequest).ConfigureAwait(false);

                log.Info($"Successfully generated single-page side-by-side PDF: {response.ResultFilePath}");

                return (FilePath)response.ResultFilePath;
            }
            catch (Exception ex)
            {
                log.Error($"Failed to generate single-page side-by-side PDF: {ex.Message}", ex);
                // Every failure, including a failed conversion, is rethrown as
                // InvalidOperationException with the original exception kept as the inner one.
                throw new InvalidOperationException($"Failed to generate single-page side-by-side PDF: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Convert a file to PDF if it's not already a PDF.
        /// Uses cached PDF if available instead of triggering Word-to-PDF conversion.
        /// </summary>
        private async Task<FilePath> ConvertToPdfIfNeeded(FilePath sourceFile, FilePath? cachedPdf, string fileType, Utilities.NetStandard.ComparisonId comparisonId, FileGenerationRequest request)
        {
            // The cached PDF is used only if it still exists on disk; a stale path falls through
            // to a new conversion.
            if (cachedPdf != null && File.Exists((string)cachedPdf))
            {
                log.Info($"Using cached {fileType} PDF: {cachedPdf}");
                return cachedPdf;
            }

            log.Info($"Converting {fileType} file to PDF: {sourceFile}");

            var conversionRequest = new ConversionRequest(comparisonId)
            {
                OriginalFilePath = sourceFile,
                TargetExtension = FileExtension.Pdf
            };

            var response = await _runnersService.RunAsync<ConversionResponse>(conversionRequest).ConfigureAwait(false);

            // A null response and a response without an output path are treated alike and stop
            // generation.
            if (response?.OutputFilePath == null)
            {
                throw new InvalidOperationException($"Conversion from {sourceFile} to PDF returned null result");
            }

            log.Info($"PDF conversion for {fileType} completed: {response.OutputFilePath}");

            // Notify orchestrator that a new file was created
            request.OnFileConverted?.Invoke(fileType, sourceFile, response.OutputFilePath);

            return response.OutputFilePath;
        }
    }
}
