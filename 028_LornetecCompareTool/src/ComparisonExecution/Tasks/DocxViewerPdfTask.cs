using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Runtime.Serialization;
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.Telemetry;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareTool.ComparisonExecution.Tasks
{
    [Serializable]
    [DataContract]
    public record DocxViewerPdfResponse(string RequestId, ContextId RequestContextId) : ResponseBase(RequestId, RequestContextId)
    {
        [DataMember]
        public FilePath? ViewerPdfFilePath { get; init; }

        [DataMember]
        public bool    IsPreview       { get; init; }
    }

    public record DocxViewerPdfOptions
    {
        public bool GeneratePreview { get; init; }
        public bool ShowComments    { get; init; }
    }

    /// <summary>
    /// Task responsible for generating a DOCX redline PDF file - the primary PDF file for Win Viewer.
    /// If the document is considered to be large enough to generate a 'preview' then we will also
    /// kick-off a shorter run to generate the first few pages of the resulting redline PDF file.
    /// </summary>
    public sealed class DocxViewerPdfTask : ComparisonTaskBase<DocxViewerPdfResponse>, IDisposable
    {
        public delegate DocxViewerPdfTask Factory(PreprocessedComparisonContext      context, 
                                                  CancellationToken                  cancellationToken);

        private static readonly ILog Log = LogManager.GetLogger(typeof(DocxViewerPdfTask));

        private readonly PreprocessedComparisonContext _context;
        private readonly CancellationToken             _cancellationToken;
        private readonly IRunnersService               _runnersService;
        private readonly ITempFileFactory              _tempFileFactory;

        // Replay to 1 item so Full or Preview PDFs will be emitted to subscribers _if_ they are already subscribed,
        // or will be replayed if a subscription comes in later. Unlike StartWith(), using Replay avoids replaying
        // the Observable for each individual subscriber (StartWith queries the Observable for each subscriber, Replay is a hot observable).
        private readonly ReplaySubject<DocxViewerPdfResponse> _pdfPreviewOrFull = new(bufferSize: 1);

        public DocxViewerPdfTask(PreprocessedComparisonContext context,
                                 CancellationToken             cancellationToken,
                                 IRunnersService               runnersService,
                                 ITempFileFactory              tempFileFactory)
        {
            _context           = context;
            _cancellationToken = cancellationToken;
            _runnersService    = runnersService;
            _tempFileFactory   = tempFileFactory;
        }

        public override ComparisonStep Name => ComparisonStep.ViewerPdfGeneration;

        /// <summary>
        /// A task to run and await result to be either a preview or full pdf response
        /// </summary>
        public Task<DocxViewerPdfResponse> FullOrPreviewViewerPdfTask => _pdfPreviewOrFull.FirstAsync().ToTask();

        /// <summary>
        /// A task to run and await the full viewer pdf result
        /// </summary>
        public Task<DocxViewerPdfResponse> FullViewerPdfTask => ToTask();

        /// <summary>
        /// Late subscribers receive the most recent PDF emitted so far, then any later one.
        /// </summary>
        public IObservable<DocxViewerPdfResponse> AsObservable() => _pdfPreviewOrFull;

        /// <summary>
        /// SetResult records the full-PDF task as this task's result, which is what
        /// FullViewerPdfTask awaits.
        /// </summary>
        public Task<DocxViewerPdfResponse> Run(FilePath redlineDocxFilePath, DocxViewerPdfOptions options) => SetResult(DoRun(redlineDocxFilePath, options));

        private async Task<DocxViewerPdfResponse> DoRun(FilePath redlineDocxFilePath, DocxViewerPdfOptions options)
        {
            // Starting both tasks before wiring them up means the preview and full renders run
            // concurrently on the worker service; a null preview task means no preview run was
            // started.
            var previewTask = GeneratePreviewViewerPdf(redlineDocxFilePath, options);
            var fullTask    = GenerateFullViewerPdf(redlineDocxFilePath, options);

            // Wire up the preview/full pdf results to the ReplaySubject so that anything can be fired into it at any point and subscribers will get notified.
            // Preview PDF always takes precedence, but is only produced in certain circumstances.
            // If an older Viewer instance asks us to produce previews, they'll get the first PDF as a preview...
            // if that PDF is actually the full thing, they'll get it, and it will be a preview - it just won't look like it.  Easy enough.
            ObservePdfPreviewOrFull(previewTask, fullTask);

            // Callers of Run always get the full PDF, never the preview; the preview only reaches
            // subscribers through the replay subject.
            return await fullTask.ConfigureAwait(false);
        }

        private Task<DocxViewerPdfResponse>? GeneratePreviewViewerPdf(FilePath redlineDocxFilePath, DocxViewerPdfOptions options)
        {
            // Should generate a preview, and only supported within certain document sizes, otherwise just wait for the full PDF to be produced
            var shouldGeneratePreview = options.GeneratePreview && DocxViewerPdfPreviewHeuristic.ShouldGeneratePreviewPdf(_context.Left, _context.Right);

            if (!shouldGeneratePreview)
            {
                return null;
            }

            return DoGeneratePreviewViewerPdf(redlineDocxFilePath, options);
        }

        private async Task<DocxViewerPdfResponse> DoGeneratePreviewViewerPdf(FilePath redlineDocxFilePath, DocxViewerPdfOptions options)
        {
            var request = new DocxRedlineToPdfRequest(_context.Id)
                          {
                              DocxRedlineFilePath = redlineDocxFilePath,
                              OutputPdfPath       = _tempFileFactory.FromFileName("viewer-preview.pdf").FilePath,
                              RedlineSettings     = null,
                              ShowComments        = options.ShowComments,
                              ShowHiddenText      = _context.RedlineProfile.CompareHiddenText,
                              PageCount           = 3
                          };

            // Tracked under a separate statistics event so preview timings are not mixed with full
            // renders.
            var pdfDocumentResponse = await _runnersService.RunAsync<DocxRedlineToPdfResponse>(request, _cancellationToken)
                                                           .WithTracking(CreateTrackingContextForPreview())
                                                           .ConfigureAwait(false);

            return pdfDocumentResponse.AsDocxViewerPdfResponse();
        }

        private async Task<DocxViewerPdfResponse> GenerateFullViewerPdf(FilePath redlineFilePath, DocxViewerPdfOptions options)
        {
            var request = new DocxRedlineToPdfRequest(_context.Id)
            {
                DocxRedlineFilePath = redlineFilePath,
                OutputPdfPath       = _tempFileFactory.FromFileName("viewer.pdf").FilePath,
                RedlineSettings     = null,
                ShowComments        = options.ShowComments,
                ShowHiddenText      = _context.RedlineProfile.CompareHiddenText
            };

            var responseTask    = _runnersService.RunAsync<DocxRedlineToPdfResponse>(request, _cancellationToken);
            var responseTracked = responseTask.WithTracking(CreateTrackingContext());
            var response        = await responseTracked.ConfigureAwait(false);

            return response.AsDocxViewerPdfResponse();
        }
        
        private TrackingContext CreateTrackingContext() =>
                 TrackingContextFactory.ForComparisonTask(Log, _context, StatisticsEventName.OfficeComparisonViewer);
        
        private TrackingContext CreateTrackingContextForPreview() =>
                 TrackingContextFactory.ForComparisonTask(Log, _context, StatisticsEventName.OfficeComparisonViewerPreview);

        private void ObservePdfPreviewOrFull(Task<DocxViewerPdfResponse>? previewTask, Task<DocxViewerPdfResponse> fullTask)
        {
            // Shared by both continuations below, which may run on different threads, so reads and
            // writes here are not synchronised.
            DocxViewerPdfResponse? firstPdf = null;

            void OnPdfReady(DocxViewerPdfResponse response)
            {
                // A preview arriving after any PDF has been emitted is dropped, so subscribers
                // never go from full back to preview. A full PDF is always emitted, even after a
                // preview.
                bool tooLate = firstPdf != null && response.IsPreview;
                if (tooLate)
                {
                    return;
                }

                firstPdf = response;
                _pdfPreviewOrFull.OnNext(response);
            }

            // If the preview task faulted or was cancelled, t.Result throws inside the continuation, so
            // nothing is emitted to the subject for that run. A failed full run errors the subject.
            previewTask?.ContinueWith(t => OnPdfReady(t.Result));
            fullTask.ContinueWith(t =>
            {
                if (t.Status == TaskStatus.RanToCompletion)
                {
                    OnPdfReady(t.Result);
                }
                else
                {
                    _pdfPreviewOrFull.OnError(t.Exception?.GetBaseException() ?? new OperationCanceledException());
                }
            });
        }

        public void Dispose()
        {
            // Disposing while a render is still running makes the later OnNext throw inside its
            // continuation.
            _pdfPreviewOrFull.Dispose();
        }
    }
}
