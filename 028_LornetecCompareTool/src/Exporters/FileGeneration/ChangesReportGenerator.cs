/*
 * Produces a changes report for a comparison in the format the request targets. The content
 * builder renders the report in a native text format, which is written to a temp file. For PDF and
 * DOCX targets that file is HTML, and it is sent to the runners service as a ConversionRequest
 * whose output path is returned. For any other target, the written temp file itself is the result.
 * CanGenerate gates GenerateAsync, and every failure inside generation is logged and rethrown as
 * InvalidOperationException.
 */
using System.IO;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.Core;
using Lornetec.CompareTool.Exporters;
using Lornetec.CompareTool.Exporters.ChangesReport;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareTool.Exporters.FileGeneration
{
    /// <summary>
    /// File generator for creating changes reports.
    /// </summary>
    public class ChangesReportGenerator : IFileGenerator
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ChangesReportGenerator));

        /// <summary>
        /// Used only to convert the HTML report when the target is PDF or DOCX.
        /// </summary>
        private readonly IRunnersService _runnersService;
        /// <summary>
        /// Supplies the temp path for the natively rendered content, which is also the final file
        /// for non-PDF and non-DOCX targets.
        /// </summary>
        private readonly ITempFileFactory _tempFileFactory;
        /// <summary>
        /// Renders report text in the format named by a string, such as "html".
        /// </summary>
        private readonly IChangesReportContentBuilder _contentBuilder;

        public ChangesReportGenerator(
            IRunnersService runnersService,
            ITempFileFactory tempFileFactory,
            IChangesReportContentBuilder contentBuilder)
        {
            _runnersService = runnersService;
            _tempFileFactory = tempFileFactory;
            _contentBuilder = contentBuilder;
        }

        public string GeneratorName => "Changes Report Generator";

        /// <summary>
        /// A new set is built on each read, so changes a caller makes to the returned set never
        /// alter later checks.
        /// </summary>
        public ISet<ArtifactIdentifiers> CanProduce => new HashSet<ArtifactIdentifiers>
        {
            ArtifactIdentifiers.ChangesReport
        };

        /// <summary>
        /// Checks return false with a debug message instead of throwing, and any exception while
        /// checking is logged and also gives false.
        /// </summary>
        public bool CanGenerate(FileGenerationRequest request)
        {
            try
            {
                if (request == null)
                {
                    Log.Debug("ChangesReportGenerator.CanGenerate: Request is null");
                    return false;
                }

                if (!CanProduce.Contains(request.RequestedFileType))
                {
                    Log.Debug(
                        $"ChangesReportGenerator.CanGenerate: Cannot produce '{request.RequestedFileType}' (not in capability set)");
                    return false;
                }

                // Check detailed requirements
                Log.Debug(
                    $"ChangesReportGenerator.CanGenerate: Can produce '{request.RequestedFileType}', checking detailed requirements...");

                if (request.Comparison == null)
                {
                    Log.Debug("ChangesReportGenerator.CanGenerate: Comparison is null");
                    return false;
                }

                // The comparison id is the only remaining requirement; GenerateAsync relies on it
                // being non-null.
                var hasComparisonId = request.Comparison.ComparisonId != null;
                Log.Debug($"ChangesReportGenerator.CanGenerate: hasComparisonId={hasComparisonId}");

                return hasComparisonId; // Changes report only needs comparison ID
            }
            catch (Exception ex)
            {
                Log.Error($"ChangesReportGenerator.CanGenerate failed for {request?.RequestedFileType}: {ex.Message}", ex);
                return false;
            }
        }

        public async Task<FilePath> GenerateAsync(FileGenerationRequest request)
        {
            // Applies the same checks as CanGenerate, so rejected requests fail before any content
            // is built.
            if (!CanGenerate(request))
            {
                throw new InvalidOperationException(
                    $"Cannot generate {request.RequestedFileType} with available inputs");
            }

            Log.Info($"Generating changes report in format: {request.TargetFormat}");

            try
            {
                var includeAllChanges = request.Options.IncludeAllChanges;
                // PDF and DOCX share one path: both render HTML first and convert it afterwards.
                // The flag later selects the conversion branch.
                var isPdfOutput = request.TargetFormat == FileExtension.Pdf ||
                                  request.TargetFormat == FileExtension.Docx;

                // For pdf/docx, html is generated first and converted afterwards.
                var nativeFormat = isPdfOutput ? "html" : request.TargetFormat.ToString().ToLowerInvariant();
                // For a Pdf or Docx target the builder is asked for "html". Any other target
                // passes its lowercased enum name, which also becomes the temp file's extension.
                // The audience is always Display here.
                var generatedContent = await _contentBuilder.GenerateContentAsync(
                    request.Comparison.ComparisonId!,
                    nativeFormat,
                    includeAllChanges,
                    ChangesReportAudience.Display,
                    ChangeListIdealData.RawChangeList(request),
                    ChangeListIdealData.DataFormat(request)).ConfigureAwait(false);

                // Empty output is rejected before anything is written; the handler below wraps
                // this error as well.
                if (string.IsNullOrEmpty(generatedContent))
                {
                    throw new InvalidOperationException(
                        "Native changes report generation produced empty content");
                }

                // The name follows the native format, so a PDF request first yields
                // "changes-report.html".
                var htmlOutputFile = _tempFileFactory.FromFileName($"changes-report.{nativeFormat}");
                File.WriteAllText(htmlOutputFile.FilePath, generatedContent, IoTools.Utf8NoBomLenient);
                Log.Debug($"Generated changes report content: {htmlOutputFile.FilePath}");

                // For targets other than PDF and DOCX, the written file is returned as-is and no
                // conversion request is made.
                if (!isPdfOutput)
                {
                    // Native content is the final artifact.
                    Log.Info($"Successfully generated changes report: {htmlOutputFile.FilePath}");
                    return htmlOutputFile.FilePath;
                }

                // For PDF/DOCX outputs, convert the HTML to the final format via the
                // configured conversion engine.
                var finalFormat = request.TargetFormat == FileExtension.Pdf ? FileExtension.Pdf : FileExtension.Docx;

                Log.Debug($"Converting HTML changes report to {finalFormat} using configured conversion engine");

                // The converter receives the HTML temp file's path and the comparison id; the HTML
                // file itself is not deleted here.
                var conversionRequest = new ConversionRequest(request.Comparison.ComparisonId!)
                {
                    OriginalFilePath = htmlOutputFile.FilePath,
                    TargetExtension = finalFormat
                };

                var conversionResponse = await _runnersService.RunAsync<ConversionResponse>(conversionRequest)
                    .ConfigureAwait(false);

                Log.Info($"Successfully generated changes report: {conversionResponse.OutputFilePath}");
                // The result is whatever path the conversion response reports, not the HTML temp
                // file.
                return new FilePath(conversionResponse.OutputFilePath);
            }
            catch (Exception ex)
            {
                // Every exception, including the empty-content one, is wrapped. For example, empty
                // content surfaces as "Failed to generate changes report: Native changes report
                // generation produced empty content".
                Log.Error($"Failed to generate changes report: {ex.Message}", ex);
                throw new InvalidOperationException($"Failed to generate changes report: {ex.Message}", ex);
            }
        }
    }
}
