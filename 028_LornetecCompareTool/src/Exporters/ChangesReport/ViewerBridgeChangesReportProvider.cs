/*
 * Produces a changes report by asking the comparison window's viewer for report HTML and writing
 * it to a temp file. For any format other than html, that file is then handed to a runner-based
 * conversion. The viewer is reached through a ViewerBridgeAdapter built on each call from the
 * window context's bundled application, so availability is checked every time rather than cached.
 * Any failure while fetching, writing or converting surfaces as an InvalidOperationException
 * wrapping the inner exception.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.Exporters.FileGeneration;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareRunner.Messages;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.Exporters.ChangesReport
{
    /// <summary>
    /// Provides changes report via the live ViewerBridge to the comparison window.
    /// </summary>
    public class ViewerBridgeChangesReportProvider : IChangesReportProvider
    {
        private readonly ComparisonWindowContext _windowContext;
        private readonly ITempFileFactory _tempFileFactory;
        private readonly IRunnersService _runnersService;

        public ViewerBridgeChangesReportProvider(
            ComparisonWindowContext windowContext,
            ITempFileFactory tempFileFactory,
            IRunnersService runnersService)
        {
            _windowContext = windowContext;
            _tempFileFactory = tempFileFactory;
            _runnersService = runnersService;
        }

        /// <summary>
        /// Returns null when the window has no bundled application or its BridgeTo is null;
        /// otherwise it returns a new adapter around BridgeTo.
        /// </summary>
        private IViewerBridge GetViewerBridge()
        {
            var bridgeTo = _windowContext.BundledApplication?.BridgeTo;
            return bridgeTo != null ? new ViewerBridgeAdapter(bridgeTo) : null;
        }

        /// <summary>
        /// Evaluated on each read by resolving the bridge again, so the result reflects the window
        /// context at that moment.
        /// </summary>
        public bool IsAvailable => GetViewerBridge() != null;

        public async Task<ChangesReportResult> GenerateAsync(ChangesReportRequest request, CancellationToken ct = default)
        {
            var viewerBridge = GetViewerBridge();
            if (viewerBridge == null || !IsAvailable)
            {
                throw new InvalidOperationException("ViewerBridge is not available for changes report generation");
            }

            try
            {
                // Determine the request key based on scope
                string changesReportRequestKey = request.Scope == "all"
                    ? "changes-report-html-all"
                    : "changes-report-html";

                // A non-empty ViewerRequestKey replaces the scope-derived key entirely, so Scope
                // then has no effect on what is sent.
                if (!string.IsNullOrEmpty(request.ViewerRequestKey))
                {
                    changesReportRequestKey = request.ViewerRequestKey;
                }

                // Get the HTML
                var result = await viewerBridge.SubmitRequestAndWaitAsync(changesReportRequestKey);
                // Only the first element of the viewer's response is used; an empty response makes
                // this index throw, and the catch below rewraps that.
                var computedHtml = result[0].ToString();

                var htmlPath = _tempFileFactory.FromFileName("changes-report.html");
                File.WriteAllText((string)htmlPath.FilePath, computedHtml);

                // Both default to the HTML file and are replaced only when conversion runs, so
                // Bytes is the size of whichever file is returned.
                FilePath outputPath = htmlPath.FilePath;
                var outputFileInfo = new FileInfo((string)htmlPath.FilePath);

                // If format is not HTML, convert it
                if (request.Format != "html")
                {
                    var convertRequest = new ConversionRequest((ContextId)request.ComparisonId)
                    {
                        OriginalFilePath = htmlPath.FilePath,
                        TargetExtension = MapFormatToFileExtension(request.Format)
                    };

                    // Run returns the response directly, so this method waits on the conversion
                    // without awaiting.
                    var convertResponse = _runnersService.Run<ConversionResponse>(convertRequest);
                    outputPath = convertResponse.OutputFilePath;
                    outputFileInfo = new FileInfo((string)outputPath);
                }

                // PageCount is estimated from the HTML length even when a converted file is
                // returned.
                return new ChangesReportResult()
                {
                    ContentPath = outputPath,
                    Bytes = outputFileInfo.Length,
                    PageCount = EstimatePageCount(computedHtml),
                    GeneratedAt = DateTime.UtcNow
                };
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Failed to generate changes report: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Matching ignores case, and any unrecognised format, such as "xlsx", falls back to Html.
        /// </summary>
        private static FileExtension MapFormatToFileExtension(string format)
        {
            return format.ToLowerInvariant() switch
            {
                "pdf" => FileExtension.Pdf,
                "docx" => FileExtension.Docx,
                "csv" => FileExtension.Csv,
                "json" => FileExtension.Json,
                _ => FileExtension.Html
            };
        }

        /// <summary>
        /// Uses integer division at 3000 characters per page with a floor of one: 7500 characters
        /// gives 2, and 2000 gives 0, which is raised to 1.
        /// </summary>
        private static int EstimatePageCount(string html)
        {
            var contentLength = html.Length;
            return Math.Max(1, contentLength / 3000);
        }
    }
}
