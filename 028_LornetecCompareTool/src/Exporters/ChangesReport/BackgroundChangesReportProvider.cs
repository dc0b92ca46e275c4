/*
 * Generates a changes-report file for a background comparison job and returns its path, byte size
 * and estimated page count. The job's ideal-format changes data is read as JSON, rendered by
 * ChangesReportContent for the requested format (html when none is given), and written to a temp
 * file. For docx and pdf, that temp file is sent to the runners service for conversion, and the
 * converted output is returned instead. Lookup failures throw before the try block, while failures
 * during rendering, writing or conversion are logged and rethrown wrapped in an
 * InvalidOperationException.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareTool.BackgroundWorker.JobManagement;
using Lornetec.CompareTool.ComparisonDisplay.Services;
using Lornetec.CompareTool.Core;
using Lornetec.ComparisonData.Reporting;
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareTool.Exporters.ChangesReport
{
    /// <summary>
    /// Changes-report provider backed by the background-comparison JobTracker. The report is
    /// generated from the comparison's ideal-format changes data and, when `.docx` or `.pdf`
    /// is requested, converted through the runners service.
    /// </summary>
    public class BackgroundChangesReportProvider : IChangesReportProvider
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(BackgroundChangesReportProvider));
        private readonly Func<JobTracker> _jobTracker;
        private readonly ITempFileFactory _tempFileFactory;
        private readonly IRunnersService _runnersService;

        public BackgroundChangesReportProvider(
            Func<JobTracker> jobTracker,
            ITempFileFactory tempFileFactory,
            IRunnersService runnersService)
        {
            _jobTracker = jobTracker;
            _tempFileFactory = tempFileFactory;
            _runnersService = runnersService;
        }

        /// <summary>
        /// This provider always reports itself available, so callers that check IsAvailable, such
        /// as the viewer composition step, always go on to call GenerateAsync.
        /// </summary>
        public bool IsAvailable => true;

        public async Task<ChangesReportResult> GenerateAsync(ChangesReportRequest request, CancellationToken ct = default)
        {
            var key = request.ComparisonId.Value;
            var job = _jobTracker().GetJob(key)
                      ?? throw new InvalidOperationException($"No background job found for comparison {key}");

            // These checks sit outside the try block, so their exceptions reach the caller
            // unlogged and unwrapped.
            if (!job.ResultFiles.TryGetValue(ArtifactIdentifiers.IdealChangesData, out var idealDataPath)
                || string.IsNullOrEmpty(idealDataPath) || !File.Exists(idealDataPath))
            {
                throw new InvalidOperationException(
                    $"Ideal-format changes data is not available for comparison {key}; cannot generate changes report.");
            }

            var json = File.ReadAllText(idealDataPath);
            var options = new ReportOptions
            {
                ViewType = job.ComparisonType == BackgroundComparisonType.SideBySide
                    ? ReportViewType.SideBySide
                    : ReportViewType.Inline
            };

            try
            {
                // Lower-casing lets values such as DOCX or Pdf match the conversion check below. A
                // null format becomes html.
                var format = (request.Format ?? "html").ToLowerInvariant();
                var markdown = ChangesReportContent.Generate(format, json, options, ChangesReportAudience.Display);
                var tempFile = _tempFileFactory.FromFileName($"changes-report.{ExportConstants.ExportFormats.ReportExtensionFor(format)}");
                // The rendered text is written as UTF-8 without a byte-order mark. For docx and
                // pdf, this file serves only as input to the conversion.
                File.WriteAllText((string)tempFile.FilePath, markdown, IoTools.Utf8NoBomLenient);

                if (format == "docx" || format == "pdf")
                {
                    // The comparison id is cast to a context id for the runner request. The target
                    // extension is chosen from the only two formats that reach this branch.
                    var conversionRequest = new ConversionRequest((ContextId)request.ComparisonId)
                    {
                        OriginalFilePath = tempFile.FilePath,
                        TargetExtension = format == "docx" ? FileExtension.Docx : FileExtension.Pdf
                    };
                    var conversionResponse = await _runnersService
                        .RunAsync<ConversionResponse>(conversionRequest, ct)
                        .ConfigureAwait(false);
                    // The byte size comes from the converted output, but the page estimate below
                    // still uses the length of the text before conversion.
                    var convertedInfo = new FileInfo((string)conversionResponse.OutputFilePath);

                    return new ChangesReportResult
                    {
                        ContentPath = new FilePath((string)conversionResponse.OutputFilePath),
                        Bytes = convertedInfo.Length,
                        PageCount = EstimatePageCount(markdown),
                        GeneratedAt = DateTime.UtcNow
                    };
                }

                var fileInfo = new FileInfo((string)tempFile.FilePath);
                return new ChangesReportResult
                {
                    ContentPath = tempFile.FilePath,
                    Bytes = fileInfo.Length,
                    PageCount = EstimatePageCount(markdown),
                    GeneratedAt = DateTime.UtcNow
                };
            }
            catch (Exception ex)
            {
                // Cancellation and conversion errors are caught here as well. They surface as
                // InvalidOperationException, with the original exception kept as the inner
                // exception.
                Log.Error($"Failed to generate native changes report for {key}: {ex.Message}", ex);
                throw new InvalidOperationException($"Failed to generate changes report: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// ~3000 characters per page.
        /// </summary>
        private static int EstimatePageCount(string content)
        {
            // Integer division rounds down, and one page is the floor. For example, 2,000
            // characters gives 0, which is raised to 1, and 7,500 characters gives 2.
            return Math.Max(1, content.Length / 3000);
        }
    }
}
