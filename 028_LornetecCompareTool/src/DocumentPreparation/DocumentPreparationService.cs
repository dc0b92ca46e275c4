/*
 * Prepares one input document for comparison by running an ordered pipeline of preparation steps
 * and reporting progress as a stream of updates. Run asks the pipeline builder which steps apply
 * and turns each into a runnable step through the step factory. It builds one context shared by
 * every step from the arguments and desktop settings, then starts RunSteps without waiting for it.
 * RunSteps feeds each step the last non-skipped result and publishes Started, Skipped, Completed
 * or Failed updates to a replay subject, which it completes when the loop ends. The caller gets
 * that subject and the leases back at once inside the returned result.
 */
using System.Diagnostics;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using log4net;
using Lornetec.Docx.Common;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Telemetry;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.ExceptionHandling;
using Lornetec.Office.Word;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.DocumentPreparation;

public class DocumentPreparationService(
    DocumentPreparationPipelineBuilder documentPreparationPipelineBuilder,
    PreparationStepFactory preparationStepFactory,
    IDesktopSettingsProvider desktopSettingsProvider,
    Func<LicensedFeatures> licensedFeatures)
    : IDocumentPreparationRunner
{
    private static readonly ILog log = LogManager.GetLogger(typeof(DocumentPreparationService));
    private readonly IDesktopSettingsProvider desktopSettingsProvider = desktopSettingsProvider;
    /// <summary>
    /// Invoked on each CreateContext call, so every run reads the licensed features at that moment
    /// rather than at construction.
    /// </summary>
    private readonly Func<LicensedFeatures> licensedFeatures = licensedFeatures;
    private readonly DocumentPreparationPipelineBuilder documentPreparationPipelineBuilder = documentPreparationPipelineBuilder;
    private readonly PreparationStepFactory preparationStepFactory = preparationStepFactory;

    /// <summary>
    /// Lets steps publish free-form notices into the same progress stream; a notice arrives as a
    /// Started update with no step and no result, which is how a consumer can tell it from a step
    /// update.
    /// </summary>
    private sealed class StateUpdateNotices : IPreparationNotices
    {
        private readonly IObserver<PreparationProgressUpdate> subject;

        public void Publish(PreparationNotice notice)
        {
            subject.OnNext(new PreparationProgressUpdate(
                PreparationStepStatus.Started,
                PreparationStep: null,
                PreparationResult: null,
                notice));
        }

        public StateUpdateNotices(IObserver<PreparationProgressUpdate> subject) { this.subject = subject; }
    }

    public DocumentPreparationResultAsync Run(DocumentPreparationArgs args)
    {
        // A replay subject buffers every update, so a subscriber that attaches to the returned
        // result after steps have already run still receives the full history and the completion.
        var subject = new ReplaySubject<PreparationProgressUpdate>();
        var cancellationToken = args.CancellationToken ?? CancellationToken.None;
        // The same leases instance is handed to every step and to the returned result, so the
        // caller holds what the steps registered.
        var leases = new PreparationLeases(cancellationToken);

        try
        {
            var steps = documentPreparationPipelineBuilder.Build(args)
                .Select(preparationStepFactory.CreateStep)
                .ToList();

            var context = CreateContext(args, new StateUpdateNotices(subject));
            var contextId = GetContextId(args);

            // RunSteps is started but not awaited, so Run returns immediately and everything after
            // the first awaited step reaches the caller only through the subject. The tracking
            // lambda is evaluated per step inside RunSteps' try block, so anything it throws
            // becomes that step's Failed update rather than being caught here.
            Task task = RunSteps(
                steps,
                context,
                contextId,
                leases,
                subject,
                step => TrackingContextFactory.ForPreparationStep(
                    log,
                    args.ComparisonId,
                    args.CompareSelectorSessionId.AssertNotNull(),
                    step.ToStatisticsEventName()),
                args.CancellationToken);
        }
        catch (Exception ex)
        {
            // Only failures while building steps, context or context id land here; they are
            // published as a Failed update with no step, and the stream is completed so
            // subscribers are not left waiting.
            subject.OnNext(new PreparationProgressUpdate(PreparationStepStatus.Failed, null, new PreparationError(ex.Message, ex), null));
            subject.OnCompleted();
        }

        return new DocumentPreparationResultAsync(args.InputFile, subject, leases);
    }

    private DocumentPreparationContext CreateContext(DocumentPreparationArgs a, IPreparationNotices notices)
    {
        var pdfCommentDisplayHint = IsCompatRoundtrip(a)
            ? PdfCommentDisplayHint.ShowInAnnotations
            : PdfCommentDisplayHint.Default;

        // A null password becomes an empty string, and the PDF to DOCX engine is chosen by the
        // licensed features from the configured setting.
        return new DocumentPreparationContext(
            inputFile: a.InputFile,
            password: a.Password ?? "",
            compareId: a.ComparisonId,
            docxToPdfConversionEngine: desktopSettingsProvider.DocxToPdfConversionEngineDto.ToDocxToPdfConversionEngine(),
            pdfToDocxConversionEngine: licensedFeatures().EffectivePdfToDocxConversionEngine(desktopSettingsProvider.PdfToDocxConversionEngineDto),
            ocrOption: a.OcrUiOption,
            textAnnotationFontName: desktopSettingsProvider.FreeTextFont,
            preserveWordCommentsInPdf: a.PreserveWordCommentsInPdfConversion,
            selectionMetadata: a.SelectionMetadata,
            pdfCommentDisplayHint: pdfCommentDisplayHint,
            stripLineNumbers: a.StripPdfLineNumbers,
            isBackgroundJob: a.IsBackgroundJob,
            notices: notices
        );
    }

    /// <summary>
    ///  Legacy DOC compared against a DOCX: the PDF comment display hint is flipped to
    ///  <see cref="PdfCommentDisplayHint.ShowInAnnotations"/>, unless the user explicitly opted
    ///  to skip the DOCX → PDF roundtrip.
    /// </summary>
    internal static bool IsCompatRoundtrip(DocumentPreparationArgs args)
    {
        // Example: a .doc input compared with a .docx, no skip flag and any output other than
        // NativeOffice or the enum's default value gives true; the same pair with NativeOffice or
        // an unset output gives false.
        return args.InputFile.OriginalFileName.Extension == FileExtension.Doc
               && args.OtherFileExtension == FileExtension.Docx
               && args.ComparisonOutput != ComparisonOutput.NativeOffice
               && args.ComparisonOutput != default
               && args.SkipDocxPdfRoundtrip == false;
    }

    /// <summary>
    /// The comparison id wins when present; otherwise the selector session id is used, and reading
    /// Value on a null session id throws InvalidOperationException, which Run reports as a Failed
    /// update.
    /// </summary>
    private static ContextId GetContextId(DocumentPreparationArgs a) =>
        a.ComparisonId == null
            ? new ContextId(a.CompareSelectorSessionId!.Value)
            : (ContextId)a.ComparisonId;

    /// <summary>
    ///  Runs each step in the pipeline in order, passing each the result of the last completed step.
    ///  
    ///  Rules:
    ///  If a step is skipped, the previous result is kept and the pipeline proceeds with the next step.
    ///  
    ///  If a step returns an error, is cancelled or throws, the whole pipeline terminates.
    /// </summary>
    internal static async Task RunSteps(
        IEnumerable<IPreparationStep> steps,
        DocumentPreparationContext context,
        ContextId contextId,
        PreparationLeases leases,
        ReplaySubject<PreparationProgressUpdate> stateUpdateSubject,
        Func<IPreparationStep, TrackingContext> getTrackingContextForStep,
        CancellationToken? cancellationToken)
    {
        var stopwatch = new Stopwatch();
        // Gives the first step a non-null predecessor result to read.
        IPreparationResult previousResult = new EmptyInitialResult();

        foreach (var step in steps)
        {
            try
            {
                // Restarted per step so the logged elapsed time covers only this step.
                stopwatch.Restart();
                if (IsMajorStep(step))
                {
                    log.Info($"({contextId}) Starting step {step.Step}");
                }
                stateUpdateSubject.OnNext(new PreparationProgressUpdate(PreparationStepStatus.Started, step, null, null));
                var result = await step.Run(contextId, context, previousResult, leases, cancellationToken ?? CancellationToken.None)
                    .WithTracking(getTrackingContextForStep(step))
                    .ConfigureAwait(false);

                // The Skipped update carries the unchanged previous result, and previousResult is
                // not replaced, so the next step sees the output of the last completed step.
                if (result is PreparationStepSkipped)
                {
                    log.Debug($"({contextId}) Step {step.Step} skipped");
                    stateUpdateSubject.OnNext(new PreparationProgressUpdate(PreparationStepStatus.Skipped, step, previousResult, null));
                    continue;
                }

                // Order matters: IsActualError ignores PreparationCancelledError so cancellations
                // fall through to WasCancelled; each check publishes its own Failed update before
                // the loop breaks.
                if (IsActualError(contextId, stateUpdateSubject, result, step)) break;
                if (WasCancelled(contextId, stateUpdateSubject, cancellationToken, result, step)) break;

                previousResult = result;
                log.Info($"({contextId}) Step {step.Step} completed ({stopwatch.ElapsedMilliseconds}ms)");
                stateUpdateSubject.OnNext(new PreparationProgressUpdate(PreparationStepStatus.Completed, step, result, null));
            }
            catch (Exception ex)
            {
                // An exception from the step, its tracking or the tracking-context lambda becomes
                // a Failed update wrapping the exception, and no later step runs.
                stateUpdateSubject.OnNext(new PreparationProgressUpdate(PreparationStepStatus.Failed, step, new PreparationError(ex.Message, ex), null));
                break;
            }
        }

        // Reached after a break and after the last step alike, so each RunSteps call completes the
        // stream once.
        stateUpdateSubject.OnCompleted();
    }

    // Steps whose start is logged.
    private static bool IsMajorStep(IPreparationStep step)
    {
        return step.Step switch
        {
            PreparationStep.OfficeValidation or
                PreparationStep.PdfValidationWithMetadataExtraction or
                PreparationStep.OcrIfNeeded or
                PreparationStep.MipDecrypt or
                PreparationStep.ConversionToPdf or
                PreparationStep.ConversionToDocx or
                PreparationStep.ConversionToXlsx => true,
            _ => false
        };
    }

    private static bool IsActualError(
        ContextId contextId,
        ReplaySubject<PreparationProgressUpdate> stateUpdateSubject,
        IPreparationResult result,
        IPreparationStep step)
    {
        switch (result)
        {
            case PreparationError e when e is not PreparationCancelledError:
            {
                // Appends the full exception text to the logged message, or nothing when the error
                // has no exception.
                var details = e.Exception != null ? $": {e.Exception}" : "";
                log.Error($"({contextId}) Error running preparation step {step.Step}: {result}{details}", e.Exception);
                stateUpdateSubject.OnNext(new PreparationProgressUpdate(PreparationStepStatus.Failed, step, result, null));
                return true;
            }
            default:
                return false;
        }
    }

    private static bool WasCancelled(
        ContextId contextId,
        ReplaySubject<PreparationProgressUpdate> stateUpdateSubject,
        CancellationToken? cancellationToken,
        IPreparationResult result,
        IPreparationStep step)
    {
        // Cancelled if the token is signalled or the step returned a cancellation error. Example:
        // the token is cancelled while a step runs and the step still returns a success result;
        // that result is discarded, previousResult stays as it was and a fresh
        // PreparationCancelledError is published. The check only runs for non-skipped results, so
        // a step skipped after cancellation lets the loop go on to the next step.
        if (!(cancellationToken?.IsCancellationRequested ?? false) && result is not PreparationCancelledError) return false;
        log.Info($"({contextId}) Step {step.Step} was cancelled");
        stateUpdateSubject.OnNext(new PreparationProgressUpdate(PreparationStepStatus.Failed, step, new PreparationCancelledError(), null));
        return true;
    }
}
