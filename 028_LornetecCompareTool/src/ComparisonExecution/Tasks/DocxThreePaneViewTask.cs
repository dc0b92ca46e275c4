/*
 * Builds the data for a three-pane view: both input documents as PDFs, the redline PDF, and a
 * scroll map from each input to the redline. The input PDFs come either from a supplied
 * shared-documents task or from converting both inputs in parallel through the document
 * preparation service. Each input PDF is then compared against the same redline with a
 * side-by-side PDF comparison, and the two comparisons run concurrently. A failed comparison is
 * logged and yields no scroll map, and the whole task then fails with InvalidOperationException,
 * while a cancellation of this task's token propagates.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.DocumentPreparation;
using Lornetec.CompareTool.Telemetry;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Dms.InputFile;
using Lornetec.ExceptionHandling;
using Lornetec.Json;
using log4net;

namespace Lornetec.CompareTool.ComparisonExecution.Tasks;

public class DocxThreePaneViewTask : ComparisonTaskBase<DocxThreePaneViewResponse>
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(DocxThreePaneViewTask));

    private readonly PreprocessedComparisonContext _context;
    private readonly CancellationToken _cancellationToken;
    private readonly DocumentPreparationService _documentPreparationService;
    private readonly InputPasswordProvider _inputPasswordProvider;
    private readonly ComparisonFactory _comparisonFactory;

    public DocxThreePaneViewTask(PreprocessedComparisonContext context, CancellationToken cancellationToken, DocumentPreparationService documentPreparationService, InputPasswordProvider inputPasswordProvider, ComparisonFactory comparisonFactory)
    {
        _context = context;
        _cancellationToken = cancellationToken;
        _documentPreparationService = documentPreparationService;
        _inputPasswordProvider = inputPasswordProvider;
        _comparisonFactory = comparisonFactory;
    }

    public delegate DocxThreePaneViewTask Factory(PreprocessedComparisonContext context, CancellationToken cancellationToken);

    public override ComparisonStep Name => ComparisonStep.ThreePaneView;

    public Task<DocxThreePaneViewResponse> Run(FilePath redlinePdfPath, Task<RedlineViewDocuments> sharedDocuments = null)
    {
        // The local Run starts at once, and its task is handed to the base class's SetResult.
        return SetResult(Run());

        async Task<DocxThreePaneViewResponse> Run()
        {
            _cancellationToken.ThrowIfCancellationRequested();
            
            Log.Info($"Generating Three Pane View Data for {redlinePdfPath}");

            // A shared-documents task lets the caller reuse PDFs already produced for another
            // view, which skips a second conversion of both inputs.
            var (leftPdf, rightPdf) = sharedDocuments == null
                ? await ConvertToPdf().ConfigureAwait(false)
                : Unpack(await sharedDocuments.ConfigureAwait(false));

            // The redline is the right side of both comparisons, so each scroll map relates one
            // original to the same redline.
            var metadataWithRedline = new ValidatedFileWithMetadata(redlinePdfPath, new(), null);
            var leftOriginalToRedlineTask = RunSingleComparePdf(leftPdf, metadataWithRedline);
            var rightOriginalToRedlineTask = RunSingleComparePdf(rightPdf, metadataWithRedline);
            // Both tasks have finished after this await, so reading .Result below does not block.
            await Task.WhenAll(leftOriginalToRedlineTask, rightOriginalToRedlineTask).ConfigureAwait(false);

            var response = CreateResponse(
                leftPdf.FilePath,
                rightPdf.FilePath,
                redlinePdfPath,
                leftOriginalToRedlineTask.Result,
                rightOriginalToRedlineTask.Result);

            Log.Info($"DocxThreePaneViewTask returning response: {response?.ToJson()} ");
            // CreateResponse returns null when either side failed, so a single failed comparison
            // fails the whole task here.
            return response ?? throw new InvalidOperationException("DocxThreePaneViewTask produced no response");
        }

        async Task<(ICompareFile LeftPdf, ICompareFile RightPdf)> ConvertToPdf()
        {
            var leftPdfTask = ConvertInputToPdf(_context.LeftInput);
            var rightPdfTask = ConvertInputToPdf(_context.RightInput);

            await Task.WhenAll(leftPdfTask, rightPdfTask).ConfigureAwait(false);

            return (leftPdfTask.Result, rightPdfTask.Result);
        }

        async Task<ICompareFile> ConvertInputToPdf(IInputFile inputFile)
        {
            using var preparationResult = _documentPreparationService.Run(new DocumentPreparationArgs(
                InputFile: inputFile,
                ComparisonOutput: ComparisonOutput.Lornetec,
                ComparisonId: _context.Id,
                CompareSelectorSessionId: _context.CompareSelectorSessionId,
                Password: _inputPasswordProvider.Get(inputFile),
#pragma warning disable CS0612
                OcrUiOption: _context.OcrOption,
#pragma warning restore CS0612
                OtherFileExtension: null,
                CancellationToken: _cancellationToken,
                PreserveWordCommentsInPdfConversion: _context.Settings.PreserveWordCommentsInPdfConversion,
                StripPdfLineNumbers: _context.Settings.StripPdfLineNumbers,
                IsBackgroundJob: _context.Settings.IsBackgroundJob));

            // The await stays inside the using scope so the result file is fetched before
            // preparationResult is disposed.
            return await preparationResult.GetResultFileAsync(_cancellationToken).ConfigureAwait(false);
        }

        async Task<PdfCompareResponse> RunSingleComparePdf(ICompareFile left, ICompareFile right)
        {
            // The record 'with' copy leaves _context itself unchanged, so the two concurrent
            // comparisons each get their own Left, Right and Lornetec-output settings.
            var settingsWithOutputFileType = _context.Settings.WithOutputType(ComparisonOutput.Lornetec);
            var preprocessedContext =
                _context with { Left = left, Right = right, Settings = settingsWithOutputFileType };
            // BuildComparison runs outside the try, so errors while building propagate instead of
            // becoming a null response.
            using var comparison = BuildComparison(preprocessedContext);
            try
            {
                var result = await comparison.Start().ConfigureAwait(false);
                return result.Response;
            }
            catch (Exception e) when (!e.IsCancellation() || !_cancellationToken.IsCancellationRequested)
            {
                Log.Warn("Three Pane View generation error:", e);
                return null;
            }
        }

        SideBySidePdfComparison BuildComparison(PreprocessedComparisonContext comparisonContext)
        {
            try
            {
                return (SideBySidePdfComparison)_comparisonFactory.BuildComparison(comparisonContext,
                    _cancellationToken);
            }
            catch (ObjectDisposedException) when (_cancellationToken.IsCancellationRequested)
            {
                throw new OperationCanceledException(_cancellationToken);
            }
        }

        DocxThreePaneViewResponse CreateResponse(
            FilePath response,
            FilePath response1,
            FilePath redlinePdf,
            PdfCompareResponse leftResponse,
            PdfCompareResponse rightResponse)
        {
            // Without both scroll maps the view cannot be built, so a partial response is never
            // returned.
            if (leftResponse == null || rightResponse == null)
            {
                return null;
            }

            return new DocxThreePaneViewResponse
            {
                OriginalPdf = response,
                ModifiedPdf = response1,
                RevisionPdf = redlinePdf,
                OriginalToRevisionScrollMap = leftResponse.ScrollMapPath,
                ModifiedToRevisionScrollMap = rightResponse.ScrollMapPath,
            };
        }
    }

    /// <summary>
    /// The shared PDFs are wrapped with empty metadata, the same way the redline is wrapped,
    /// because only their paths are needed for the comparisons.
    /// </summary>
    private static (ICompareFile Left, ICompareFile Right) Unpack(RedlineViewDocuments documents)
    {
        return (
            new ValidatedFileWithMetadata(documents.Left, new Dictionary<MetadataKey, string>(), null),
            new ValidatedFileWithMetadata(documents.Right, new Dictionary<MetadataKey, string>(), null));
    }

    private TrackingContext TrackingContext =>
        TrackingContextFactory.ForComparisonTask(Log, _context, StatisticsEventName.DocxViewerPreview);
}
