/*
 * Builds extra pages, either a summary of changes or a full changes report, as Docx files and
 * merges them before and/or after a comparison result document through the runners service.
 * Summary statistics come from a DocxComparisonSummaryStatsRequest and are turned into a Docx by
 * SummaryPageGenerator. The resulting path and its position are wrapped in a SummaryReport, which
 * holds no loaded comparison. RunAsync then sorts the reports around the main document and sends
 * one MergeDocumentsRequest. The synchronous entry points block on the async chain through
 * AsyncHelpers.RunSync. A failed statistics call, conversion or merge yields null, and the merge
 * path then falls back to a plain copy of the target.
 */
using System.IO;
using Lornetec.AppInsights;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.ComparisonDisplay.Services;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Exporters.ChangesReport;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.ExceptionHandling;
using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Processor.SummaryStatistics;
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareTool.Exporters.Composition;

public class ExportAdditionalPagesComposer(
    SummaryPageGenerator summaryPageGenerator,
    IRunnersService runnersService,
    ITempFileFactory tempFileFactory,
    IDesktopSettingsProvider settingsProvider,
    Func<Activation.LicensedFeatures> licensedFeatures,
    IChangesReportContentBuilder changesReportContentBuilder)
{
    /// <summary>
    /// Context sufficient for generating the summary page as document and merging it into the result.
    /// Unlike <see cref="ComparisonWindowContext"/> it doesn't contain <see cref="LoadedComparison"/>,
    /// which allows for releasing of the input file locks once it is no longer needed.
    /// </summary>
    /// <param name="ComparisonId">
    /// Corresponds to the <see cref="ComparisonWindowContext.Context.Id"/>.
    /// </param>
    internal record SummaryReport(
        ComparisonId ComparisonId,
        NewPagePosition Position,
        FilePath? Path);

    private static readonly ILog Log = LogManager.GetLogger(typeof(ExportAdditionalPagesComposer));
    private readonly SummaryPageGenerator _summaryPageGenerator = summaryPageGenerator;
    private readonly IRunnersService _runnersService = runnersService;
    private readonly ITempFileFactory _tempFileFactory = tempFileFactory;
    private readonly IDesktopSettingsProvider _settingsProvider = settingsProvider;
    /// <summary>
    /// Stored as a factory and invoked at merge time, so the conversion engine is worked out from
    /// the licensed features at the moment each merge request is built.
    /// </summary>
    private readonly Func<Activation.LicensedFeatures> _licensedFeatures = licensedFeatures;
    private readonly IChangesReportContentBuilder _changesReportContentBuilder = changesReportContentBuilder;


    /// <summary>
    /// The redline export merges into the generated redline file; AssertNotNull requires that the
    /// redline generation task has produced a path.
    /// </summary>
    internal FilePath Run(DocxRedlineExportComparisonResult result) =>
        Run(result.Ctx, result.DocxCompareResponse, result.DocxRedlineGenerationTask.RedlineFilePath.AssertNotNull());

    /// <summary>
    /// Revision and text-only results merge into the revision Docx returned by the compare
    /// response.
    /// </summary>
    internal FilePath Run(DocxRevisionComparisonResult result) =>
        Run(result.Ctx, result.Response, result.Response.RevisionDocxFilePath);

    internal FilePath Run(DocxTextOnlyComparisonResult result) =>
        Run(result.Ctx, result.Response, result.Response.RevisionDocxFilePath);

    /// <summary>
    /// Prepares an additional page with a summary of changes and merges it into the target document.
    /// </summary>
    /// <param name="target">Path to the PDF/Docx document to which the page should be prepended/appended.</param>
    private FilePath Run(PreprocessedComparisonContext ctx, DocxCompareResponse response, FilePath target)
    {
        // Chains statistics and page preparation with the merge; CancellationToken.None is used
        // because this synchronous path offers the caller no way to cancel.
        Func<Task<FilePath>> task = async () =>
        {
            var report = await PrepareAsync(ctx, response, CancellationToken.None).ConfigureAwait(false);
            // The target's own name is reused as the output name, so the merged result carries the
            // same file name as the document it extends.
            var mergedFile = await RunAsync(target, target.Name, CancellationToken.None, report).ConfigureAwait(false);
            return mergedFile.FilePath;
        };

        // Blocks the calling thread until both the preparation and the merge have completed.
        return AsyncHelpers.RunSync(task);
    }

    internal async Task<SummaryReport> PrepareAsync(
        PreprocessedComparisonContext ctx,
        DocxCompareResponse response,
        CancellationToken ct)
    {
        // GetSummaryStatistics yields null for a failed runner call, but rethrows when the token
        // was cancelled.
        var summary = await GetSummaryStatistics(ctx, response, ct).ConfigureAwait(false);
        // Passing a null position makes the inner PrepareAsync use the configured summary page
        // position.
        return await PrepareAsync(ctx, summary, position: null, ct: ct).ConfigureAwait(false);
    }

    internal SummaryReport Prepare(
        PreprocessedComparisonContext ctx,
        DocxComparisonSummary summary,
        NewPagePosition? position = null)
    {
        Func<Task<SummaryReport>> task = () => PrepareAsync(ctx, summary, position, ct: CancellationToken.None);
        return AsyncHelpers.RunSync(task);
    }
    
    private async Task<SummaryReport> PrepareAsync(
        PreprocessedComparisonContext ctx,
        DocxComparisonSummary summary,
        NewPagePosition? position,
        CancellationToken ct)
    {
        // An explicit position wins; otherwise the desktop setting decides where the page goes,
        // including whether it is skipped.
        var workingPosition = position ?? _settingsProvider.SummaryPagePosition;
        var summaryReportFile = await _summaryPageGenerator.PrepareSummaryDocxAsync(
                workingPosition,
                ctx.Id,
                summary,
                ctx.RedlineProfile.RedlineMarkupScheme,
                ct)
            .ConfigureAwait(false);

        // Path is null when the generator returned no file; the merge step later ignores such a
        // report instead of failing.
        return new SummaryReport(ctx.Id, workingPosition, summaryReportFile?.FilePath);
    }

    /// <summary>
    /// Prepares an additional page with the complete changes report for the given comparison context.
    /// </summary>
    internal SummaryReport PrepareChangesReport(
        ComparisonWindowContext ctx,
        bool includeAllChanges,
        NewPagePosition? position = null)
    {
        // Unlike PrepareAsync, a null position here does not read the settings: GetValueOrDefault
        // turns it into the enum's zero value.
        var effectivePosition = position.GetValueOrDefault();
        var filePath = TryGenerateChangesReport(ctx, includeAllChanges, effectivePosition);
        return new SummaryReport(ctx.Context.Id, effectivePosition, filePath);
    }

    /// <summary>
    /// Synchronous wrapper over RunAsync for callers that cannot await.
    /// </summary>
    internal TempFile Run(FilePath target, FileName fileName, params SummaryReport[] reports)
    {
        Func<Task<TempFile>> task = () => RunAsync(target, fileName, ct: CancellationToken.None, reports);
        return AsyncHelpers.RunSync(task);
    }

    internal async Task<TempFile> RunAsync(
        FilePath target,
        FileName fileName,
        CancellationToken ct,
        params SummaryReport[] reports)
    {
        var mergedFile = await MergeDocumentWithSummaryReportsAsync(reports, target, fileName, ct).ConfigureAwait(false);
        // A null merge result covers two cases: no report had a usable file, or the merge failed.
        // Either way the caller still gets a copy of the target under the requested name, made
        // through the static default factory.
        return mergedFile ?? TempFileFactory.Default.AsCopyOfExistingFile(target, fileName);
    }

    /// <summary>
    /// Generates a page with summary of changes. This page can be either prepended or appended to the result of
    /// the comparison.
    /// </summary>
    /// <returns>
    /// The <see cref="FilePath"/> to the generated page file or `null` if the page couldn't be generated.
    /// </returns>
    public async Task<FilePath?> GenerateSummaryPageAsync(
        ComparisonId comparisonId,
        FilePath revisionDocxFile,
        FileName leftDisplayName,
        FileName rightDisplayName,
        RedlineSettings redlineSettings,
        NewPagePosition position,
        CancellationToken ct)
    {
        if (position == NewPagePosition.Skipped)
        {
            // Let the function return null value. This simplifies consumers' code as compared to
            // entering a method and checking whether the feature is turned on or not.
            return null;
        }

        // Every exception here, including one raised by cancellation, is turned into null, whereas
        // GetSummaryStatistics lets cancellation propagate.
        try
        {
            var request = new DocxComparisonSummaryStatsRequest(comparisonId)
            {
                DocxRevisionFile = revisionDocxFile,
                LeftFileDisplayName = leftDisplayName,
                RightFileDisplayName = rightDisplayName
            };
            
            var summaryResponse = await _runnersService.RunAsync<DocxComparisonSummaryStatsResponse>(
                request,
                ct).ConfigureAwait(false);

            // A runner response without statistics means no page is produced, not an error.
            if (summaryResponse.SummaryStatistics == null)
            {
                return null;
            }

            var tempFile = await _summaryPageGenerator.PrepareSummaryDocxAsync(
                    position,
                    comparisonId,
                    summaryResponse.SummaryStatistics,
                    redlineSettings,
                    ct)
                .ConfigureAwait(false);

            // The generator may return no file, which also ends as a null result.
            return tempFile?.FilePath;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Executes <see cref="DocxComparisonSummaryStatsRequest"/> comparison runner request.
    /// </summary>
    /// <returns>
    /// The summary statistics of the comparison or `null` if they couldn't be generated.
    /// </returns>
    private async Task<DocxComparisonSummary?> GetSummaryStatistics(
        PreprocessedComparisonContext context,
        DocxCompareResponse docxResponse,
        CancellationToken ct)
    {
        // Builds the same statistics request as GenerateSummaryPageAsync, taking the revision file
        // from the compare response and the display names from the context's inputs.
        try
        {
            var request = new DocxComparisonSummaryStatsRequest(context.Id)
            {
                DocxRevisionFile = docxResponse.RevisionDocxFilePath,
                LeftFileDisplayName = context.LeftInput.DisplayFileName,
                RightFileDisplayName = context.RightInput.DisplayFileName
            };
            var summaryResponse =
                await _runnersService.RunAsync<DocxComparisonSummaryStatsResponse>(request, ct).ConfigureAwait(false);

            return summaryResponse.SummaryStatistics;
        }
        catch (Exception) when (!ct.IsCancellationRequested)
        {
            return null;
        }
    }

    private FilePath? TryGenerateChangesReport(
        ComparisonWindowContext ctx,
        bool includeAllChanges,
        NewPagePosition position)
    {
        // Skipped returns before any content is built or any temp file is written.
        if (position == NewPagePosition.Skipped)
        {
            return null;
        }

        // Blocks synchronously on the async content builder, asking for HTML for display, based on
        // the Docx comparison data.
        var content = _changesReportContentBuilder.GenerateContentAsync(
                ctx.Context.Id,
                "html",
                includeAllChanges,
                ChangesReportAudience.Display,
                null,
                ComparisonDataFormat.Docx)
            .GetAwaiter()
            .GetResult();

        // The HTML is written to a temp file as UTF-8 without a BOM and then converted to Docx by
        // the runner, because the merge step combines document files.
        var htmlFile = _tempFileFactory.FromFileName("changes-report.html");
        File.WriteAllText((string)htmlFile.FilePath, content, IoTools.Utf8NoBomLenient);

        var request = new ConversionRequest(ctx.Context.Id)
        {
            OriginalFilePath = htmlFile.FilePath,
            TargetExtension = FileExtension.Docx
        };

        // Only the conversion is guarded; failures while building the content or writing the HTML
        // file propagate to the caller.
        try
        {
            var response = _runnersService.Run<ConversionResponse>(request);
            return response.OutputFilePath;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Executes <see cref="Lornetec.CompareRunner.Messages.MergeDocumentsRequest"/> comparison runner request.
    /// </summary>
    /// <returns>
    /// The <see cref="FilePath"/> to the merged file
    /// or `null` if the request wasn't executed or the request failed.
    /// </returns>
    private async Task<TempFile?> MergeDocumentWithSummaryReportsAsync(
        IEnumerable<SummaryReport> reports,
        FilePath document,
        FileName outputFilename,
        CancellationToken ct)
    {
        // The id is taken from the first report enumerated, even when that report has no path or
        // is skipped, and it is reused for the merge request and telemetry.
        var comparisonId = (ComparisonId?)null;
        var reportsBefore = new List<SummaryReport>();
        var reportsAfter = new List<SummaryReport>();
        foreach (var report in reports)
        {
            comparisonId ??= report.ComparisonId;
            // Reports without a generated file are dropped before the position is looked at.
            if (report.Path == null)
            {
                continue;
            }

            switch (report.Position)
            {
                case NewPagePosition.Skipped:
                    // Do nothing.
                    break;
                case NewPagePosition.Start:
                    reportsBefore.Add(report);
                    break;
                case NewPagePosition.End:
                    reportsAfter.Add(report);
                    break;
                // Both places the same file on each side of the document.
                case NewPagePosition.Both:
                    reportsBefore.Add(report);
                    reportsAfter.Add(report);
                    break;
                default:
                    // Any position outside the four handled values stops the merge with an
                    // exception instead of being silently dropped.
                    throw new InvalidOperationException($"Unexpected report position: {report.Position}");
            }
        }

        // With nothing to place there is no runner call, and RunAsync falls back to copying the
        // target.
        if (reportsBefore.Count == 0 && reportsAfter.Count == 0)
        {
            return null;
        }

        // Holds because any report that reached a list also went through the assignment above.
        Assert.That(comparisonId != null, "comparisonId is not null");
        var filePaths = new List<FilePath>();
        filePaths.AddRange(reportsBefore.Select(r => r.Path.AssertNotNull()));
        // The main document's index equals the number of pages placed before it.
        var mainDocumentIndex = filePaths.Count;
        filePaths.Add(document);
        // The after list is reversed so that pages mirror the start side. Example: A(Start),
        // B(End), C(Both) gives before [A, C] and after [B, C], so the merge list is A, C,
        // document, C, B with MainDocumentIndex 2; the first report given stays outermost on both
        // sides.
        filePaths.AddRange(reportsAfter.Select(e => e.Path.AssertNotNull()).Reverse());

        var request = new MergeDocumentsRequest(comparisonId)
        {
            FilePaths = filePaths,
            OutputFileName = outputFilename,
            MainDocumentIndex = mainDocumentIndex,
            PdfToDocxConversionEngine = _licensedFeatures().EffectivePdfToDocxConversionEngine(_settingsProvider.PdfToDocxConversionEngineDto)
        };

        // Set only after the runner returned and the temp file was wrapped, so a failed merge is
        // reported as unsuccessful.
        var success = false;

        // The lambda captures the success variable itself, so when it runs it sees the value
        // assigned inside the try rather than the initial false.
        using (new TelemetryBenchmark(time => TrackExecutionOfMerge(time, success, comparisonId)))
        {
            // Consider failures to generate summary page as non-essential.
            // It prevents failures due to the summary page content.
            // Also, the page is optional and requested on case-by-case basis allowing to still export requested file.
            try
            {
                var response = await _runnersService.RunAsync<MergeResponse>(request, ct).ConfigureAwait(false);
                var tempFile = TempFile.From(response.ResultFilePath);
                success = true;
                return tempFile;
            }
            catch (Exception) when (!ct.IsCancellationRequested)
            {
                return null;
            }
        }
    }

    private static void TrackExecutionOfMerge(TimeSpan time, bool success, ComparisonId comparisonId)
    {
        // The elapsed time is sent in seconds, together with the outcome and the comparison id.
        var log = LoggingDtoBuilder.BuildForExecutionOfMerge(time.TotalSeconds, success, comparisonId);
        TrackInsightsPubSub.Instance.TrackCustomRequest(log);
    }
}
