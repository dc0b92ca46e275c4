/*
 * Asks the runners service to copy selected pages of a redline PDF into a new temporary PDF. Run
 * receives the PDF path and a list of page indices. The request adjusts that list through
 * ChangedPagesFirstPage using a desktop setting and names a per-comparison output file. Run sends
 * the request with tracking and passes the pending task to SetResult in ComparisonTaskBase, which
 * makes the run single-shot.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Exporters;
using Lornetec.CompareTool.Telemetry;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareTool.ComparisonExecution.Tasks;

public class DocxRedlinePdfFilterPagesTask : ComparisonTaskBase<FilterPdfPagesResponse>
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(DocxRedlinePdfFilterPagesTask));

    private readonly PreprocessedComparisonContext context;
    private readonly CancellationToken cancellationToken;
    private readonly IRunnersService runnersServicesService;
    private readonly ITempFileFactory tempFileFactory;
    private readonly IDesktopSettingsProvider settingsProvider;

    public DocxRedlinePdfFilterPagesTask(
        PreprocessedComparisonContext context, CancellationToken cancellationToken,
        IRunnersService runnersServicesService, ITempFileFactory tempFileFactory,
        IDesktopSettingsProvider settingsProvider)
    {
        this.context = context;
        this.cancellationToken = cancellationToken;
        this.runnersServicesService = runnersServicesService;
        this.tempFileFactory = tempFileFactory;
        this.settingsProvider = settingsProvider;
    }

    public override ComparisonStep Name => ComparisonStep.FilterPdfPages;

    public Task<FilterPdfPagesResponse> Run(FilePath redlinePdfPath, IReadOnlyList<int> pageIndices)
    {
        return SetResult(RunInternal(redlinePdfPath, pageIndices));
    }

    private Task<FilterPdfPagesResponse> RunInternal(FilePath redlinePdfPath, IReadOnlyList<int> pageIndices)
    {
        // An already-cancelled token throws synchronously out of Run, so no temp file name is
        // created and no request is sent.
        cancellationToken.ThrowIfCancellationRequested();
        var request = CreateRequest(redlinePdfPath, pageIndices);
        return runnersServicesService.RunAsync<FilterPdfPagesResponse>(request, cancellationToken)
            .WithTracking(TrackingContext());
    }

    private FilterPdfPagesRequest CreateRequest(FilePath redlinePdfPath, IReadOnlyList<int> pageIndices)
    {
        // The file name embeds context.Id.Value, which keeps outputs of different comparisons
        // apart. For example, an id value of 42 gives redline-changed-pages-42.pdf. Two runs for
        // the same comparison would name the same file.
        var outputPath = tempFileFactory.FromFileName(
            $"redline-changed-pages-{context.Id.Value}.pdf").FilePath;
        return new FilterPdfPagesRequest(context.Id)
        {
            PdfPath = redlinePdfPath,
            Pages = ChangedPagesFirstPage.Apply(pageIndices, settingsProvider.IncludeChangedPagesFirstPage),
            OutputPath = outputPath
        };
    }

    private TrackingContext TrackingContext()
    {
        // Reports under the same statistics event name as DocxChangeListTask, so the two tasks
        // cannot be told apart by that event alone.
        return TrackingContextFactory.ForComparisonTask(Log, context, StatisticsEventName.SentenceLevelChangeListStarted);
    }

    public delegate DocxRedlinePdfFilterPagesTask Factory(
        PreprocessedComparisonContext context, CancellationToken cancellationToken);
}
