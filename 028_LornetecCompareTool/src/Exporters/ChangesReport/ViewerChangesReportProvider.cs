/*
 * Produces a comparison's Changes Report by asking the content builder for HTML and writing it to
 * a temp file. For "docx" or "pdf" that file is then sent through the runners service for
 * conversion, and the converted file is returned instead. The format defaults to "html" and is
 * lowercased first, so "PDF" and "pdf" behave alike. Any failure is logged and rethrown as an
 * InvalidOperationException that wraps the original exception.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.ComparisonDisplay.Services;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.Exporters.ChangesReport;

/// <summary>
/// <see cref="IChangesReportProvider"/> that renders the comparison's Changes Report via
/// <see cref="IChangesReportContentBuilder"/>, writes the resulting HTML to a temp file, and
/// converts it to DOCX or PDF via the CompareRunner pipeline when requested.
/// </summary>
public class ViewerChangesReportProvider : IChangesReportProvider
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(ViewerChangesReportProvider));

    private readonly InteractiveViewerScopeSource _scopeSource;
    private readonly ITempFileFactory _tempFileFactory;
    private readonly IRunnersService _runnersService;
    private readonly IChangesReportContentBuilder _contentBuilder;

    public ViewerChangesReportProvider(
        InteractiveViewerScopeSource scopeSource,
        ITempFileFactory tempFileFactory,
        IRunnersService runnersService,
        IChangesReportContentBuilder contentBuilder)
    {
        _scopeSource = scopeSource;
        _tempFileFactory = tempFileFactory;
        _runnersService = runnersService;
        _contentBuilder = contentBuilder;
    }

    public bool IsAvailable => _scopeSource.IsAvailable;

    /// <inheritdoc />
    public async Task<ChangesReportResult> GenerateAsync(ChangesReportRequest request, CancellationToken ct = default)
    {
        var format = (request.Format ?? "html").ToLowerInvariant();

        try
        {
            // The data format is always DOCX and the audience always Display, whatever output
            // format was requested.
            var html = await _contentBuilder.GenerateContentAsync(
                request.ComparisonId, format, IsDesignatedScope(request), ChangesReportAudience.Display,
                dataFormat: ComparisonDataFormat.Docx).ConfigureAwait(false);

            // The HTML is written even for DOCX or PDF, because the conversion request reads its
            // input from this file's path.
            var tempHtml = _tempFileFactory.FromFileName("changes-report." + ExportConstants.ExportFormats.ReportExtensionFor(format));
            System.IO.File.WriteAllText((string)tempHtml.FilePath, html, IoTools.Utf8NoBomLenient);

            switch (format)
            {
                case "docx":
                case "pdf":
                {
                    var outputExtension = format == "docx" ? FileExtension.Docx : FileExtension.Pdf;
                    var response = await _runnersService.RunAsync<ConversionResponse>(
                        new ConversionRequest((ContextId)request.ComparisonId) { OriginalFilePath = tempHtml.FilePath, TargetExtension = outputExtension },
                        ct).ConfigureAwait(false);
                    // Bytes are measured on the converted file on disk, not on the HTML.
                    var rendered = new FileInfo((string)response.OutputFilePath);
                    return NewResult(new FilePath((string)response.OutputFilePath), rendered.Length, html);
                }

                default:
                    // Any other format value, including unrecognised ones, returns the HTML temp
                    // file itself.
                    return NewResult(tempHtml.FilePath, new FileInfo((string)tempHtml.FilePath).Length, html);
            }
        }
        catch (Exception ex)
        {
            // This also catches cancellation from the token, so cancellation surfaces as
            // InvalidOperationException.
            Log.Error($"Failed to generate native changes report: {ex.Message}", ex);
            throw new InvalidOperationException($"Failed to generate changes report: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Only the exact string "all" selects the designated scope; null or any other value gives
    /// false.
    /// </summary>
    private static bool IsDesignatedScope(ChangesReportRequest request) => request.Scope == "all";

    /// <summary>
    /// PageCount is an estimate from integer division with a floor of 1: 7,500 HTML characters give
    /// 2 pages, and 2,000 give 0, raised to 1.
    /// </summary>
    private static ChangesReportResult NewResult(FilePath contentPath, long bytes, string html) => new()
    {
        ContentPath = contentPath,
        Bytes = bytes,
        PageCount = Math.Max(1, html.Length / 3000),
        GeneratedAt = DateTime.UtcNow,
    };
}
