/*
 * Drives one comparison from document preparation through the comparison run and mirrors its
 * progress in a flat list of display steps. The constructor builds the preparation and comparison
 * steps, queuing or skipping each one by output type, by background-job deferral and by whether
 * input files exist. RunComparison prepares documents from input files or from a precomputed
 * revision and then resolves PreparationCompleted. It then builds the launch context, runs the
 * comparison, stores the result, updates the recent-files list and raises
 * IndividualComparisonFinishedEvent. Update callbacks from the preparation service and from the
 * comparison move the display steps forward, and the failure paths mark unfinished steps and
 * forward errors to the optional progress reporter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.ComparisonExecution;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.DocumentPreparation;
using Lornetec.CompareTool.CustomControls.DisplayStep;
using Lornetec.CompareTool.Recent;
using Lornetec.CompareTool.Telemetry;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using Newtonsoft.Json;

namespace Lornetec.CompareTool.ComparisonProgress
{
    /// <summary>
    /// Manages the execution and lifecycle of a comparison.
    /// </summary>
    public sealed class ComparisonExecutionManager
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ComparisonExecutionManager));

        /// <summary>
        /// Factory for creating instances of <see cref="ComparisonExecutionManager"/>.
        /// </summary>
        /// <param name="comparisonContext">The context for the comparison to be executed.</param>
        /// <returns>A new instance of <see cref="ComparisonExecutionManager"/>.</returns>
        public delegate ComparisonExecutionManager Factory(ComparisonContext comparisonContext);

        /// <summary>
        /// Invoked once for each input-file preparation in PrepareDocumentsInput, and the service
        /// it returns is disposed when that method ends.
        /// </summary>
        private readonly CombinedDocumentPreparationService.Factory CombinedDocumentPreparationServiceFactory;

        private readonly IRecentDocumentsService RecentDocumentsService;
        private readonly IFilePersistenceDetectionService FilePersistenceDetectionService;

        /// <summary>
        /// Every use goes through a null-conditional call, so a null reporter only turns off
        /// progress forwarding and changes nothing else.
        /// </summary>
        private readonly IProgressReporter? ProgressReporter;

        private readonly ComparisonContext ComparisonContext;

        private readonly ComparisonFactory ComparisonFactory;

        private readonly IRunnersService RunnersService;

        /// <summary>
        /// Fired when an individual comparison is completed.
        /// </summary>
        public event EventHandler<IndividualComparisonFinishedEventArgs>?
            IndividualComparisonFinishedEvent;

        /// <summary>
        /// Assigned only after a comparison finishes and passes the second cancellation check;
        /// RunComparison calls ReportCompleted only when this is non-null.
        /// </summary>
        private IComparisonResult? _resultingComparison;
        /// <summary>
        /// Completed only through the TrySet methods, so the first outcome sticks and any later one
        /// is ignored.
        /// </summary>
        private readonly TaskCompletionSource<bool> _preparationCompleted;

        /// <summary>
        /// Lets callers wait for preparation alone. It faults with the exception that RunComparison
        /// throws, which for password and protection errors is the wrapping
        /// InvalidOperationException, and it is cancelled on cancellation.
        /// </summary>
        public Task PreparationCompleted => _preparationCompleted.Task;

        /// <summary>
        /// Stays null until preparation succeeds and RunComparison assigns it through
        /// ComparisonLaunchContext.
        /// </summary>
        private PreprocessedComparisonContext? _comparisonLaunchContext;

        // Document preparation steps
        private readonly IList<DisplayStep> _steps;
        /// <summary>
        /// These three steps form the preparation phase; the constructor marks all of them Skipped
        /// when the context has no input files.
        /// </summary>
        private readonly DisplayStep _stepDocumentsLoad;
        private readonly DisplayStep _stepDocumentsValidate;
        private readonly DisplayStep _stepDocumentsConvert;

        // Comparison steps
        private readonly IList<DisplayStep> _comparisonSteps;
        /// <summary>
        /// These steps form the comparison phase; each has its own MoveProgress list, so
        /// preparation and comparison never move each other's steps.
        /// </summary>
        private readonly DisplayStep _stepDocumentsCompare;
        private readonly DisplayStep _stepRevisionLines;
        private readonly DisplayStep _stepPdfOutput;
        private readonly DisplayStep _stepDepartures;
        private readonly DisplayStep _stepPagesChanged;

        /// <summary>
        /// Creates a new instance of <see cref="ComparisonExecutionManager"/>.
        /// </summary>
        /// <param name="comparisonContext">The context for the comparison to be executed.</param>
        /// <param name="progressReporter">Optional IPC progress reporter.</param>
        public ComparisonExecutionManager(
            ComparisonContext comparisonContext,
            IRunnersService runnersService,
            TaskEstimationService estimationService,
            CombinedDocumentPreparationService.Factory combinedDocumentPreparationServiceFactory,
            ComparisonFactory comparisonFactory,
            IRecentDocumentsService recentDocumentsService,
            IFilePersistenceDetectionService filePersistenceDetectionService,
            IProgressReporter? progressReporter = null)
        {
            // Completed only through the TrySet methods, so whichever outcome comes
            // first wins and later attempts are ignored instead of throwing.
            _preparationCompleted = new TaskCompletionSource<bool>();
            RunnersService = runnersService;
            ComparisonContext = comparisonContext;
            CombinedDocumentPreparationServiceFactory = combinedDocumentPreparationServiceFactory;
            ComparisonFactory = comparisonFactory;
            RecentDocumentsService = recentDocumentsService;
            FilePersistenceDetectionService = filePersistenceDetectionService;
            ProgressReporter = progressReporter;

            string comparisonId = comparisonContext.Settings.Id.Value;

            Logger.Info($"Started comparison {comparisonId} " +
                        $"(ProgressReporter: {(progressReporter != null ? "enabled" : "disabled")})");

            // The estimate is the sum of the two per-side load estimates, so 2 s for the left file
            // and 3 s for the right gives 5 s.
            _stepDocumentsLoad = new DisplayStep()
            {
                Comparison = comparisonContext.Settings.Id,
                Name = Culture.ComparisonProgress.Step_LoadingDocuments,
                TimeEstimate = estimationService.EstimateLoadTime(comparisonContext.LeftInput) +
                               estimationService.EstimateLoadTime(comparisonContext.RightInput)
            };

            _stepDocumentsValidate = new DisplayStep()
            {
                Comparison = comparisonContext.Settings.Id,
                Name = Culture.ComparisonProgress.Step_ValidatingDocuments,
                TimeEstimate = estimationService.EstimateConvertTime(
                                   comparisonContext.LeftInput,
                                   comparisonContext.RightInput),
            };

            _stepDocumentsConvert = new DisplayStep()
            {
                Comparison = comparisonContext.Settings.Id,
                Name = Culture.ComparisonProgress.Step_ConvertingDocuments,
                TimeEstimate = estimationService.EstimateConvertTime(
                    comparisonContext.LeftInput,
                    comparisonContext.RightInput),
            };

            // No State is set here, so this step keeps DisplayStep's default state and is never
            // Skipped by the constructor.
            _stepDocumentsCompare = new DisplayStep()
            {
                Comparison = comparisonContext.Settings.Id,
                Name = Culture.ComparisonProgress.Step_FindingChanges,
                TimeEstimate = estimationService.EstimateComparisonTime(
                                   comparisonContext.LeftInput,
                                   comparisonContext.RightInput)
            };

            // Queued only for Redline output whose DocxChangeList step is not deferred. A
            // background Redline job still queues it, because Redline deferral covers only
            // ViewerPdfGeneration, RedlinePdfGeneration and ThreePaneView.
            _stepRevisionLines = new DisplayStep()
            {
                Comparison = comparisonContext.Settings.Id,
                Name = Culture.ComparisonProgress.Step_RenderingRevisionLines,
                State = IsDeferredToBackground(
                    comparisonContext,
                    ComparisonStep.DocxChangeList)
                    ? DisplayStepState.Skipped
                    : comparisonContext.Settings.OutputType == ComparisonOutput.Redline
                        ? DisplayStepState.Queued
                        : DisplayStepState.Skipped,
                TimeEstimate = estimationService.EstimateRevisionLineGenerationTime()
            };

            // Skipped when either PDF step is deferred, whatever RequiresPdfOutput says. A
            // background Redline job defers both and skips it; an interactive job that needs PDF
            // output queues it.
            _stepPdfOutput = new DisplayStep()
            {
                Comparison = comparisonContext.Settings.Id,
                Name = Culture.ComparisonProgress.Step_GeneratingPdfOutput,
                State = IsDeferredToBackground(
                            comparisonContext,
                            ComparisonStep.ViewerPdfGeneration)
                        || IsDeferredToBackground(
                            comparisonContext,
                            ComparisonStep.RedlinePdfGeneration)
                        ? DisplayStepState.Skipped
                        : comparisonContext.RequiresPdfOutput()
                            ? DisplayStepState.Queued
                            : DisplayStepState.Skipped,
                TimeEstimate = estimationService.EstimatePdfGenerationTime()
            };

            // Uses a fixed 4 s estimate rather than the estimation service, and is queued only for
            // departures-table output.
            _stepDepartures = new DisplayStep()
            {
                Comparison = comparisonContext.Settings.Id,
                Name = Culture.ComparisonProgress.Step_BuildingDeparturesTable,
                State = comparisonContext.Settings.OutputType == ComparisonOutput.DeparturesTable
                    ? DisplayStepState.Queued
                    : DisplayStepState.Skipped,
                TimeEstimate = TimeSpan.FromSeconds(4)
            };

            // Uses the same fixed 4 s estimate and is queued only for changed-pages output.
            _stepPagesChanged = new DisplayStep()
            {
                Comparison = comparisonContext.Settings.Id,
                Name = Culture.ComparisonProgress.Step_DeterminingChangedPages,
                State = comparisonContext.Settings.OutputType == ComparisonOutput.ChangedPages
                    ? DisplayStepState.Queued
                    : DisplayStepState.Skipped,
                TimeEstimate = TimeSpan.FromSeconds(4)
            };

            // Set up document preparation steps
            _steps = new List<DisplayStep>()
            {
                _stepDocumentsLoad,
                _stepDocumentsValidate,
                _stepDocumentsConvert,
            };

            // If the comparison has no input files, skip the document preparation steps.
            if (!comparisonContext.HasInputFiles())
            {
                // Every step helper passes its list through ExcludeSkipped first, so steps skipped
                // here are left out of all later progress and failure marking.
                _steps
                    .ForEach(step => step.State = DisplayStepState.Skipped);
            }

            // Kept apart from _steps; Steps concatenates the two lists into a new list on each
            // read, with the preparation steps first.
            _comparisonSteps = new List<DisplayStep>()
            {
                _stepDocumentsCompare,
                _stepRevisionLines,
                _stepPdfOutput,
                _stepDepartures,
                _stepPagesChanged,
            };
        }

        /// <summary>
        /// List of steps meant for displaying the progress.
        /// </summary>
        public IReadOnlyList<DisplayStep> Steps => _steps
            .Concat(_comparisonSteps)
            .ToList();

        /// <summary>
        /// Assigned once in RunComparison, right after preparation succeeds and the cancellation
        /// check passes.
        /// </summary>
        public PreprocessedComparisonContext? ComparisonLaunchContext
        {
            get => _comparisonLaunchContext;
            private set => _comparisonLaunchContext = value;
        }

        /// <summary>
        /// Executes the comparison.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token for the comparison.</param>
        /// <returns>A task representing the comparison execution.</returns>
        public async Task RunComparison(
            CancellationToken cancellationToken)
        {
            var settings = ComparisonContext.Settings;
            Logger.Info($"RunComparison started for {settings.Id}");
            Logger.Debug(
                $"Starting comparison {settings.Id} " +
                $"with {{output: {settings.OutputType}, " +
                $"ocr: {settings.OcrOption}, " +
                $"files: [{ComparisonContext.LeftInput.OriginalFileName}, " +
                $"{ComparisonContext.RightInput.OriginalFileName}]}}");

            // Start IPC reporting if a reporter was provided
            ProgressReporter?.Initialize(Steps);
            // When ProgressReporter is null the using declaration receives null and disposes
            // nothing. Otherwise reporting ends when the method exits, after the final Report
            // calls.
            using var _ = ProgressReporter?.BeginReporting();

            try
            {
                Logger.Debug($"Starting document preparation for {settings.Id}");
                // Only the input-file path is wrapped with this tracking context; the precomputed
                // path runs untracked.
                var preparationTrackingContext =
                    TrackingContextFactory.ForDocumentPreparationStart(
                        Logger, settings.Id, settings.CompareSelectorSessionId);

                (ICompareFile leftFile, ICompareFile rightFile) =
                    ComparisonContext.HasInputFiles()
                        ? await PrepareDocumentsInput(cancellationToken)
                            .WithTracking(preparationTrackingContext)
                            .ConfigureAwait(false)
                        : await PrepareDocumentsPrecomputed(
                                settings.PrecomputedRevision.AssertNotNull(),
                                cancellationToken)
                            .ConfigureAwait(false);

                Logger.Info($"Document preparation completed for {settings.Id}");
                // Resolved before the comparison starts, so anyone awaiting PreparationCompleted
                // resumes while the comparison is still running.
                _preparationCompleted.TrySetResult(true);

                // A cancellation seen here goes to the cancellation handler. Because the
                // preparation task already holds a result, its TrySetCanceled returns false and
                // PreparationCompleted stays successful.
                cancellationToken.ThrowIfCancellationRequested();

                ComparisonLaunchContext = CreatePreprocessedContext(leftFile, rightFile);

                Logger.Debug($"Launch context resolved for {settings.Id}");

                // The reporter gets the resolved files and settings before any comparison step is
                // reported.
                ProgressReporter?.EnrichMetadata(ComparisonLaunchContext);

                var comparisonTrackingContext =
                    TrackingContextFactory.ForComparisonStart(
                        Logger, ComparisonLaunchContext);

                Logger.Debug($"Starting actual comparison for {settings.Id}");

                // Calls the private overload, which resets the comparison steps and forwards
                // comparison updates until the comparison finishes.
                var comparison = await RunComparison(
                                     ComparisonLaunchContext,
                                     cancellationToken)
                    .WithTracking(comparisonTrackingContext)
                    .ConfigureAwait(false);

                Logger.Info($"Comparison completed successfully for {settings.Id}, " +
                            $"result type: {comparison.GetType().Name}");

                // A cancellation here means the result is never stored, the recent-files list is
                // not touched, no event fires and ReportCompleted is not called.
                cancellationToken.ThrowIfCancellationRequested();

                _resultingComparison = comparison;

                // Add files to recent list (if applicable)
                if (ComparisonContext.HasInputFiles())
                {
                    // Only input-file comparisons add recent entries. AddToRecentFilesAsync logs
                    // its own failures, so they never fail the comparison.
                    await AddToRecentFilesAsync();
                }

                // Raised synchronously on whatever thread resumed after ConfigureAwait(false),
                // which need not be the caller's thread.
                IndividualComparisonFinishedEvent
                    ?.Invoke(this, new IndividualComparisonFinishedEventArgs
                    {
                        ComparisonResult = comparison
                    });

                Logger.Debug($"IndividualComparisonFinishedEvent fired for {settings.Id}");

                comparison = null;
            }
            catch (Exception ex) when (ex.IsCancellation())
            {
                // This filtered catch comes first, so cancellations never reach the general
                // handler; steps are left in their current states on this path.
                Logger.Warn($"Comparison {settings.Id} was cancelled", ex);
                _preparationCompleted.TrySetCanceled();
                ProgressReporter?.ReportCancelled();
                throw;
            }
            catch (PreparationPasswordRequiredException passwordEx)
            {
                // Only file names and flags are logged, and these come from the exception's
                // requirement list.
                var passwordInfo = string.Join(", ", passwordEx.PasswordRequirements.Select(r => $"{r.FileName} (isOlder: {r.IsOlderFile}, incorrect: {r.IsIncorrectPassword})"));
                Logger.Info($"Password required for comparison {settings.Id}: {passwordInfo}");

                // One requirement flagged as an incorrect password is enough for
                // INCORRECT_PASSWORD; otherwise the code is PASSWORD_REQUIRED.
                var isIncorrectPassword = passwordEx.PasswordRequirements.Any(r => r.IsIncorrectPassword);
                var olderFile = passwordEx.PasswordRequirements.FirstOrDefault(r => r.IsOlderFile);
                var newerFile = passwordEx.PasswordRequirements.FirstOrDefault(r => !r.IsOlderFile);

                // A side with no entry in the requirements falls back to that input's original
                // file name, with the left input treated as the older file.
                var olderFileName = olderFile?.FileName ?? ComparisonContext.LeftInput.OriginalFileName.ToString();
                var newerFileName = newerFile?.FileName ?? ComparisonContext.RightInput.OriginalFileName.ToString();

                var errorCode = isIncorrectPassword ? "INCORRECT_PASSWORD" : "PASSWORD_REQUIRED";

                // Serialize structured error for frontend consumption
                // Security: passwords themselves are never sent, only error metadata
                var structuredError = JsonConvert.SerializeObject(new
                {
                    success = false,
                    errorCode,
                    message = passwordEx.Message,
                    referenceData = new
                    {
                        olderNeedsPassword = passwordEx.OlderNeedsPassword,
                        newerNeedsPassword = passwordEx.NewerNeedsPassword,
                        olderFileName,
                        newerFileName,
                    }
                });

                // The same string, the ERR: prefix followed by the JSON, goes to the reporter and
                // becomes the thrown exception's message.
                var errorMessage = $"ERR:{structuredError}";

                // Callers see an InvalidOperationException with the password exception as its
                // inner exception, not the original type.
                var ex = new InvalidOperationException(errorMessage, passwordEx);
                _preparationCompleted.TrySetException(ex);
                ProgressReporter?.ReportFailed(errorMessage);
                MarkRemainingStepsAsFailedAndUpStreamFailed(Steps);
                throw ex;
            }
            catch (PreparationMipException mipEx) when (settings.IsBackgroundJob)
            {
                // Handled here only for background jobs; in other jobs the exception falls through
                // to the general catch. Reference identity with LeftInput marks the older file,
                // and any other input counts as newer.
                var isOlderFile = ReferenceEquals(mipEx.InputFile, ComparisonContext.LeftInput);
                Logger.Info($"Purview protection blocked comparison {settings.Id}: " +
                            $"{mipEx.MipError.GetType().Name} on the {(isOlderFile ? "older" : "newer")} file");

                // The error string is built elsewhere from the protection error, the affected side
                // and both original file names, and is used exactly like the password error
                // string.
                var errorMessage = MipStructuredError.Build(
                    mipEx.MipError,
                    isOlderFile,
                    ComparisonContext.LeftInput.OriginalFileName.ToString(),
                    ComparisonContext.RightInput.OriginalFileName.ToString());

                var ex = new InvalidOperationException(errorMessage, mipEx);
                _preparationCompleted.TrySetException(ex);
                ProgressReporter?.ReportFailed(errorMessage);
                MarkRemainingStepsAsFailedAndUpStreamFailed(Steps);
                throw ex;
            }
            catch (Exception ex)
            {
                // The original exception is rethrown with its stack intact; the reporter gets the
                // localized failure text formatted with the exception message.
                Logger.Error($"Comparison {settings.Id} failed: {ex.Message}", ex);
                _preparationCompleted.TrySetException(ex);
                ProgressReporter?.ReportFailed(string.Format(CultureInfo.InvariantCulture, Lornetec.Culture.ComparisonProgress.Background_Failed, ex.Message));
                MarkRemainingStepsAsFailedAndUpStreamFailed(Steps);
                throw;
            }

            // On success, every non-skipped step becomes Completed, including any that no update
            // ever reached.
            SkipRemainingSteps(Steps);
            Logger.Info($"RunComparison completed for {settings.Id}");

            if (_resultingComparison != null)
            {
                ProgressReporter?.ReportCompleted(_resultingComparison);
            }
        }

        private async Task<(ICompareFile leftFile, ICompareFile rightFile)> PrepareDocumentsInput(
            CancellationToken cancellationToken)
        {
            // Despite its name, SkipAllSteps marks the first non-skipped step Started and the rest
            // Queued, so Load shows as started before the first update arrives.
            SkipAllSteps(
                _steps);

            // IDisposable - stop forwarding events.
            using var preparationService = CombinedDocumentPreparationServiceFactory();
            // Both callbacks stay subscribed until preparationService is disposed at the end of
            // this method.
            preparationService.Updates
                .Subscribe(OnPreparationUpdate, OnPreparationComplete);

            (ICompareFile leftFile, ICompareFile rightFile) =
                await preparationService.PrepareDocumentsWithPasswordHandling(
                    ComparisonContext,
                    cancellationToken)
                    .ConfigureAwait(false);

            return (leftFile, rightFile);
        }

        private async Task<(ICompareFile leftFile, ICompareFile rightFile)> PrepareDocumentsPrecomputed(
            FilePath revision,
            CancellationToken cancellationToken)
        {
            // The precomputed path fetches only the revision file's metadata through the runners
            // service; no preparation updates fire, and the preparation steps stay Skipped from
            // the constructor.
            var optionsRequest =
                new DocumentMetadataRequest(ComparisonContext.Settings.Id)
                {
                    FilePath = revision
                };
            
            var revisionProperties =
                await RunnersService.RunAsync<DocumentMetadataResponse>(
                        optionsRequest,
                        cancellationToken)
                    .ConfigureAwait(false);

            // Entries with null values are dropped so the dictionary holds only non-null values;
            // ToDictionary would throw on a duplicate key.
            var dictionary = revisionProperties
                .Metadata
                .Where(pair => pair.Value != null)
                .ToDictionary(pair => pair.Key, pair => pair.Value!);
            
            // The same object is returned for both sides of the comparison.
            var file = new ValidatedFileWithMetadata(revision, dictionary, null);
            var leftResult = (ICompareFile) file;
            var rightResult = (ICompareFile) file;

            return (leftResult, rightResult);
        }

        private void OnPreparationUpdate(PreparationStep preparationStep)
        {
            // An unmapped step is logged and shown as Load rather than throwing, so a new
            // preparation step cannot break progress display.
            var displayPhase = TryDisplayPhaseFor(preparationStep)
                ?? GetDisplayPhaseForUnknownStep(preparationStep);

            var displayStep = displayPhase switch
            {
                PreparationDisplayPhase.Load => _stepDocumentsLoad,
                PreparationDisplayPhase.Validate => _stepDocumentsValidate,
                PreparationDisplayPhase.Convert => _stepDocumentsConvert,
                _ => _stepDocumentsLoad,
            };

            // Marks earlier non-skipped preparation steps Completed, this one Started and later
            // ones Queued.
            MoveProgress(displayStep, _steps);
        }

        private void OnPreparationComplete()
        {
            // When the preparation stream completes, every non-skipped preparation step becomes
            // Completed, even phases that sent no update.
            SkipRemainingSteps(_steps);
        }

        /// <summary>
        /// Maps a <see cref="PreparationStep"/> to the display phase it belongs to, or
        /// <c>null</c> when the step is not recognised. Exposed for testing.
        /// </summary>
        internal static PreparationDisplayPhase? TryDisplayPhaseFor(
            PreparationStep preparationStep)
        {
            // Several preparation steps share one display phase; only the enum values listed here
            // map to a phase, and any other value returns null.
            switch (preparationStep)
            {
                // Loading documents from their sources.
                case PreparationStep.Load:
                case PreparationStep.LoadFromDms:
                case PreparationStep.ReloadFileIfNeeded:
                case PreparationStep.MipDecrypt:
                case PreparationStep.ExtractSelection:
                    return PreparationDisplayPhase.Load;

                // Validating documents and collecting their metadata.
                case PreparationStep.OfficeValidation:
                case PreparationStep.PdfValidationWithMetadataExtraction:
                case PreparationStep.DocxMetadataExtraction:
                case PreparationStep.DefaultMetadataExtraction:
                case PreparationStep.NoOpValidation:
                    return PreparationDisplayPhase.Validate;

                // Converting documents and applying document repairs.
                case PreparationStep.OcrIfNeeded:
                case PreparationStep.StripPdfStructureTags:
                case PreparationStep.ConversionToPdf:
                case PreparationStep.ConversionToDocx:
                case PreparationStep.ConversionToXlsx:
                    return PreparationDisplayPhase.Convert;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Always returns Load and logs a warning naming the step; used only as the fallback for
        /// TryDisplayPhaseFor.
        /// </summary>
        private static PreparationDisplayPhase GetDisplayPhaseForUnknownStep(
            PreparationStep preparationStep)
        {
            Logger.Warn($"Preparation step '{preparationStep}' has no display phase mapping; " +
                         "reporting it as the loading phase");

            return PreparationDisplayPhase.Load;
        }


        private PreprocessedComparisonContext CreatePreprocessedContext(
            ICompareFile leftFile,
            ICompareFile rightFile)
        {
            // The prepared files are paired with the original inputs and settings, so later stages
            // can reach both the processed and the source files.
            return new PreprocessedComparisonContext(
                left: leftFile,
                leftInput: ComparisonContext.LeftInput,
                right: rightFile,
                rightInput: ComparisonContext.RightInput,
                settings: ComparisonContext.Settings);
        }

        private async Task<IComparisonResult> RunComparison(
            PreprocessedComparisonContext context,
            CancellationToken cancellationToken)
        {
            // Gives the comparison phase the same start state as preparation: first non-skipped
            // step Started, the rest Queued.
            SkipAllSteps(
                _comparisonSteps);
            // Disposed once Start's task completes or throws, which stops forwarding updates to
            // OnComparisonUpdate.
            using var comparison = ComparisonFactory.BuildComparison(context, cancellationToken);

            comparison.Updates.Subscribe(OnComparisonUpdate, OnComparisonComplete);
            return await comparison
                .Start()
                .ConfigureAwait(false);
        }

        private void OnComparisonUpdate(ComparisonStep step)
        {
            // Unlike preparation updates, an unmapped comparison step throws
            // ArgumentOutOfRangeException inside the update callback. The DOCX, Office and PDF
            // comparison steps all share one display step.
            var displayStep = step switch
            {
                ComparisonStep.DocxCompare => _stepDocumentsCompare,
                ComparisonStep.DocxRedlineBase => _stepDocumentsCompare,
                ComparisonStep.DocxRedline => _stepDocumentsCompare,
                ComparisonStep.DocxChangeList => _stepDocumentsCompare,
                ComparisonStep.AnnotateMetadata => _stepDocumentsCompare,
                ComparisonStep.ExcelRedline => _stepDocumentsCompare,
                ComparisonStep.PowerPointRedline => _stepDocumentsCompare,
                ComparisonStep.PdfCompare => _stepDocumentsCompare,
                ComparisonStep.ViewerPdfGeneration => _stepPdfOutput,
                ComparisonStep.RedlinePdfGeneration => _stepPdfOutput,
                ComparisonStep.PptxViewerPdf => _stepPdfOutput,
                ComparisonStep.ThreePaneView => _stepPdfOutput,
                ComparisonStep.OfficeCompare => _stepDocumentsCompare,
                ComparisonStep.DeparturesTable => _stepDepartures,
                ComparisonStep.FilterPdfPages => _stepPagesChanged,
                _ => throw new ArgumentOutOfRangeException(nameof(step))
            };

            MoveProgress(displayStep, _comparisonSteps);
        }

        private void OnComparisonComplete()
        {
            // Marks every non-skipped comparison step Completed when the comparison's update
            // stream ends.
            SkipRemainingSteps(_comparisonSteps);
        }

        /// <summary>
        /// Determines whether the given step of a background job is produced later in the
        /// background, so that it is not shown as part of the foreground progress.
        /// </summary>
        private static bool IsDeferredToBackground(
            ComparisonContext comparisonContext,
            ComparisonStep step)
        {
            // Interactive jobs never defer a step, so their display states depend only on output
            // type and PDF needs.
            if (!comparisonContext.Settings.IsBackgroundJob)
            {
                return false;
            }

            // Redline background jobs defer the viewer PDF, the redline PDF and the three-pane
            // view.
            if (comparisonContext.Settings.OutputType == ComparisonOutput.Redline)
            {
                return step switch
                {
                    ComparisonStep.ViewerPdfGeneration => true,
                    ComparisonStep.RedlinePdfGeneration => true,
                    ComparisonStep.ThreePaneView => true,
                    _ => false,
                };
            }

            // For this output type only viewer PDF generation is deferred, so its other steps
            // still show in the foreground.
            if (comparisonContext.Settings.OutputType == ComparisonOutput.Lornetec)
            {
                return step == ComparisonStep.ViewerPdfGeneration;
            }

            return false;
        }

        /// <summary>
        /// Moves the progress forwards.
        ///
        /// All the steps before will be set to success, the current one will be set to in progress
        /// while the following ones will stay the same.
        /// </summary>
        /// <param name="stepOutAfter">The current step.</param>
        /// <param name="steps">All available steps.</param>
        private static void MoveProgress(DisplayStep stepOutAfter, IList<DisplayStep> steps)
        {
            var nonSkippedSteps = steps
                .ExcludeSkipped()
                .ToList();
            // When stepOutAfter is skipped, IndexOf returns -1. Every index then compares greater
            // than -1, so all non-skipped steps become Queued.
            var stepIndex = nonSkippedSteps.IndexOf(stepOutAfter);

            foreach ((DisplayStep step, int index) in
                     nonSkippedSteps.SelectWithIndex())
            {
                // Later steps are set back to Queued, not left as they were. For example, with
                // non-skipped [Compare, PdfOutput, Departures] and PdfOutput current at index 1,
                // Compare becomes Completed, PdfOutput Started and Departures Queued.
                step.State = index.CompareTo(stepIndex) switch
                {
                    < 0 => DisplayStepState.Completed,
                    0 => DisplayStepState.Started,
                    > 0 => DisplayStepState.Queued,
                };
            }
        }

        private static void SkipAllSteps(IEnumerable<DisplayStep> steps)
        {
            // Steps already Completed or Failed are reset too, because only skipped steps are
            // filtered out.
            var notFailed = steps
                .ExcludeSkipped()
                .ToList();

            notFailed
                .Take(1)
                .ForEach(step => step.State = DisplayStepState.Started);
            notFailed
                .Skip(1)
                .ForEach(step => step.State = DisplayStepState.Queued);
        }

        /// <summary>
        /// Marks all steps that are not skipped as completed.
        ///
        /// Use when no failure has been encountered.
        /// </summary>
        private static void SkipRemainingSteps(IEnumerable<DisplayStep> steps)
        {
            // Any non-skipped step becomes Completed, whatever its earlier state.
            DisplayStepExtensions.ExcludeSkipped(steps)
                .ForEach(step => step.State = DisplayStepState.Completed);
        }

        /// <summary>
        /// Marks steps that have not finished as failed or upstream-failed.
        ///
        /// The first unfinished step in the flow is the failed step
        /// All following steps are upstream-failed.
        /// </summary>
        private static void MarkRemainingStepsAsFailedAndUpStreamFailed(
            IEnumerable<DisplayStep> steps)
        {
            // Only steps whose IsFinished is false are changed. If Load reports finished while
            // Validate and Convert do not, Validate becomes Failed and Convert UpstreamFailed.
            var notFailed = steps
                .ExcludeSkipped()
                .Where(step => step.IsFinished == false)
                .ToList();

            notFailed
                .Take(1)
                .ForEach(step => step.State = DisplayStepState.Failed);
            notFailed.Skip(1)
                .ForEach(step => step.State = DisplayStepState.UpstreamFailed);
        }

        /// <summary>
        /// Every exception is caught and logged, so a problem with the recent-files list never
        /// fails an otherwise finished comparison.
        /// </summary>
        private async Task AddToRecentFilesAsync()
        {
            try
            {
                Logger.Debug($"Adding files to recent list for comparison {ComparisonContext.Settings.Id}");

                var recentFiles = new List<RecentFile>();

                // Left and right are checked separately, so one side can be remembered while the
                // other is dropped.
                var leftRecent = CreateRecentFile(ComparisonContext.LeftInput, "Left");
                if (leftRecent != null)
                {
                    recentFiles.Add(leftRecent);
                }

                var rightRecent = CreateRecentFile(ComparisonContext.RightInput, "Right");
                if (rightRecent != null)
                {
                    recentFiles.Add(rightRecent);
                }

                if (recentFiles.Any())
                {
                    Logger.Info($"Adding {recentFiles.Count} files to recent files");
                    // Task.Run moves the synchronous Add call off the continuing thread; the add
                    // is skipped when neither file qualifies.
                    await Task.Run(() => RecentDocumentsService.Add(recentFiles))
                        .ConfigureAwait(false);
                }
                else
                {
                    Logger.Debug("No files qualified for recent files list");
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to add files to recent list: {ex.Message}", ex);
            }
        }

        private RecentFile? CreateRecentFile(
            Lornetec.Dms.InputFile.IInputFile file,
            string fileType)
        {
            if (file == null)
            {
                Logger.Debug($"{fileType} input file is null, not adding to recent files");
                return null;
            }

            // Files that the persistence service says should not be remembered are dropped and
            // logged with their resource path.
            if (!FilePersistenceDetectionService.ShouldRememberFile(file.ResourcePath, file.Source))
            {
                Logger.Debug($"{fileType} file not persistent, not adding to recent files: {file.ResourcePath}");
                return null;
            }

            Logger.Debug($"Creating recent file entry for {fileType}: {file.DisplayFileName} ({file.Source})");

            // The entry's URL is the resource path and its timestamp is the current UTC time.
            return new RecentFile
            {
                FileName = file.DisplayFileName,
                Url = file.ResourcePath,
                Source = file.Source,
                Timestamp = DateTime.UtcNow
            };
        }
    }
}
