/*
 * Turns a DOCX redline into a PDF by sending a DocxRedlineToPdfRequest to a runner through
 * IRunnersService and reshaping the reply into a DocxRedlinePdfResponse. Run checks cancellation,
 * builds the request from the comparison context's redline profile and a temp output path, awaits
 * the tracked runner call, and converts the reply with AsDocxRedlinePdfResponse. The Factory
 * delegate supplies the context and token for each task, while the runner service and temp file
 * factory arrive as extra constructor parameters.
 */
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.CompareTool.ComparisonExecution.Tasks;

public sealed class DocxRedlinePdfTask : ComparisonTaskBase<DocxRedlinePdfResponse>
{
    /// <summary>
    /// The delegate's parameters match only the constructor's first two parameters, not its service
    /// parameters.
    /// </summary>
    public delegate DocxRedlinePdfTask Factory(
        PreprocessedComparisonContext context,
        CancellationToken cancellationToken);

    private static readonly ILog Log = LogManager.GetLogger(typeof(DocxRedlinePdfTask));

    private readonly PreprocessedComparisonContext Context;
    private readonly CancellationToken CancellationToken;
    private readonly IRunnersService RunnersService;
    private readonly ITempFileFactory TempFileFactory;

    public DocxRedlinePdfTask(
        PreprocessedComparisonContext context,
        CancellationToken cancellationToken,
        IRunnersService runnersService,
        ITempFileFactory tempFileFactory)
    {
        Context = context;
        CancellationToken = cancellationToken;
        RunnersService = runnersService;
        TempFileFactory = tempFileFactory;
    }

    public override ComparisonStep Name => ComparisonStep.RedlinePdfGeneration;

    /// <summary>
    /// Converts a DOCX redline to PDF.
    /// </summary>
    /// <param name="redlineDocxFilePath">Path to the DOCX redline to convert to PDF.</param>
    /// <param name="changeListPath">
    /// Optional path to a change-list file that is passed to the runner along with the PDF conversion request.
    /// </param>
    /// <returns>The result of PDF conversion.</returns>
    public Task<DocxRedlinePdfResponse> Run(FilePath redlineDocxFilePath, FilePath? changeListPath = null)
    {
        // Core is async, so a cancellation thrown inside it becomes a canceled task handed to
        // SetResult rather than an exception thrown from Run.
        return SetResult(Core(redlineDocxFilePath, changeListPath));

        async Task<DocxRedlinePdfResponse> Core(FilePath redlineDocxFilePath, FilePath? changeListPath)
        {
            // Checked before a temp path is reserved or a request is sent, so a cancelled
            // comparison creates neither.
            CancellationToken.ThrowIfCancellationRequested();

            var request = CreateRedlinePdfRequest(redlineDocxFilePath, changeListPath);
            var response = await RunnersService
                .RunAsync<DocxRedlineToPdfResponse>(request, CancellationToken)
                .WithTracking(CreateTrackingContext())
                .ConfigureAwait(false);

            // Copies the runner's PdfFilePath into RedlinePdfFilePath and keeps the request and
            // context ids.
            return response.AsDocxRedlinePdfResponse();
        }
    }

    private DocxRedlineToPdfRequest CreateRedlinePdfRequest(FilePath redlineDocxFilePath, FilePath? changeListPath)
    {
        // The output PDF location comes from the temp file factory under a fixed file name; the
        // runner writes the PDF there.
        FilePath pdfFilePath = TempFileFactory.FromFileName("redline-export.pdf").FilePath;

        // Comments are always shown and hidden text follows the profile's CompareHiddenText.
        // PageCount is 0; in the response extensions a RequestedPageCount of 0 is what marks a
        // result as not a preview.
        return new(Context.Id)
        {
            DocxRedlineFilePath = redlineDocxFilePath,
            OutputPdfPath = pdfFilePath,
            RedlineSettings = Context.RedlineProfile.RedlineMarkupScheme,
            ShowComments = true,
            ShowHiddenText = Context.RedlineProfile.CompareHiddenText,
            PageCount = 0,
            ChangeListPath = changeListPath,
        };
    }

    /// <summary>
    /// Tags this task's telemetry with the DocxRedlinePdfTask event name.
    /// </summary>
    private TrackingContext CreateTrackingContext() => Telemetry.TrackingContextFactory.ForComparisonTask(
        Log, Context, StatisticsEventName.DocxRedlinePdfTask);
}
