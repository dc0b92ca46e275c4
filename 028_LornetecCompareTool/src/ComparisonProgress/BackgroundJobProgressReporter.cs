using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.BackgroundWorker.JobManagement;
using Lornetec.CompareTool.CustomControls.DisplayStep;
using Lornetec.Culture;
using log4net;

namespace Lornetec.CompareTool.ComparisonProgress;

/// <summary>
/// Background progress reporter that reports to the JobTracker instead of spawning wizard windows.
/// </summary>
public class BackgroundJobProgressReporter : IProgressReporter, IDisposable
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(BackgroundJobProgressReporter));
    private readonly JobTracker _jobTracker;
    private readonly string _jobId;
    private readonly ComparisonContext _comparisonContext;
    private TaskProgressGroup? _process;
    private bool _isDisposed;
    private IEnumerable<DisplayStep> _steps = Enumerable.Empty<DisplayStep>();

    /// <summary>
    /// Initializes a new instance of the <see cref="BackgroundJobProgressReporter"/> class.
    /// </summary>
    /// <param name="jobTracker">The job tracker to update.</param>
    /// <param name="jobId">The unique job identifier.</param>
    /// <param name="comparisonContext">The comparison context being processed.</param>
    public BackgroundJobProgressReporter(JobTracker jobTracker, string jobId, ComparisonContext comparisonContext)
    {
        // The job is registered as soon as the reporter is built, before Initialize or
        // BeginReporting, so it appears in the tracker right away.
        _jobTracker = jobTracker ?? throw new ArgumentNullException(nameof(jobTracker));
        _jobId = jobId ?? throw new ArgumentNullException(nameof(jobId));
        _comparisonContext = comparisonContext ?? throw new ArgumentNullException(nameof(comparisonContext));

        // Add job to tracker immediately - no need to wait for enrichment
        _jobTracker.AddJob(jobId, comparisonContext, null);

        Logger.Info($"Added background job {jobId} to JobTracker");
    }

    /// <inheritdoc/>
    public void Initialize(IEnumerable<DisplayStep> steps)
    {
        ArgumentNullException.ThrowIfNull(steps, nameof(steps));
        // Copied to a list so the same step instances get the handler added here and removed in
        // Dispose.
        _steps = steps.ToList();  // Materialize to prevent multiple enumeration

        // Calling Initialize twice subscribes the steps again without removing the earlier
        // handlers.
        _process = new TaskProgressGroup(_steps);

        // Subscribe to step changes - workers call MarkComplete()/SetStarted() directly
        foreach (var step in _steps)
        {
            step.PropertyChanged += OnStepChanged;
        }

        Logger.Info($"Initialized progress reporter for background job {_jobId} with {_steps.Count()} steps");
    }

    /// <summary>
    /// Handles step state changes - called automatically when workers mark steps complete.
    /// </summary>
    private void OnStepChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Events fired before Initialize, or for other properties, are ignored.
        if (e.PropertyName != nameof(DisplayStep.State) || _process == null)
            return;

        // Exceptions are logged and swallowed, because this runs inside a worker's property setter
        // and must not break the comparison.
        try
        {
            // Recalculate progress based on completed steps
            _process.UpdateProgress(1.0);  // Step changed, so refresh calculation

            var percent = _process.Progress;
            var currentStepName = GetCurrentStepName();
            // The step name is passed as both the status and the detail text.
            _jobTracker.UpdateJobProgress(_jobId, percent, currentStepName, currentStepName);

            Logger.Debug($"Background job {_jobId} progress updated: {percent}% - {currentStepName}");
        }
        catch (Exception ex)
        {
            Logger.Error("Error updating background job progress: " + ex.Message, ex);
        }
    }

    /// <inheritdoc/>
    public IDisposable BeginReporting()
    {
        // Set initial status
        var firstStep = _steps.FirstOrDefault()?.Name ?? Culture.ComparisonProgress.Step_LoadingDocuments;
        // Without steps the status falls back to the localized loading-documents text.
        _jobTracker.UpdateJobProgress(_jobId, 0, firstStep, firstStep);

        // For background jobs, we don't need a wizard lifetime scope
        return null!;
    }

    /// <inheritdoc/>
    public void EnrichMetadata(PreprocessedComparisonContext enrichedContext)
    {
        // Update job with extracted metadata (document names, statistics)
        _jobTracker.EnrichJobMetadata(_jobId, enrichedContext);
        Logger.Info($"Enriched metadata for background job {_jobId}");
    }

    /// <inheritdoc/>
    public void ReportCompleted(IComparisonResult result)
    {
        // Collect result data for notification
        _jobTracker.CollectResultData(_jobId, result);

        // Update tracker with final result
        _jobTracker.UpdateJobProgress(
            _jobId,
            100,
            Culture.ComparisonProgress.Background_CompletedSuccessfully,
            Culture.ComparisonProgress.Background_Ready);

        Logger.Info($"Background job {_jobId} completed");
    }

    /// <inheritdoc/>
    public void ReportFailed(string errorMessage)
    {
        // Failure and cancellation both go through FailJob; only the message tells them apart.
        _jobTracker.FailJob(_jobId, errorMessage);
        Logger.Info($"Background job {_jobId} failed: {errorMessage}");
    }

    /// <inheritdoc/>
    public void ReportCancelled()
    {
        _jobTracker.FailJob(_jobId, Culture.ComparisonProgress.Background_Cancelled);
        Logger.Info($"Background job {_jobId} cancelled");
    }

    /// <summary>
    /// Gets the current step name being processed.
    /// </summary>
    private string GetCurrentStepName()
    {
        // Find the step that's currently started
        var currentStep = _steps.FirstOrDefault(s => s.State == DisplayStepState.Started);
        // A started step takes priority over completed steps, so the name shown is the one being
        // worked on.
        if (currentStep != null)
            return currentStep.Name;

        // If no step is started, find the last completed step
        var completedSteps = _steps.Where(s => s.State == DisplayStepState.Completed).ToList();
        // With no step started, the last completed step in list order is shown; with no steps at
        // all, the loading-documents text.
        if (completedSteps.Any())
            return completedSteps.Last().Name;

        // Default to first step
        return _steps.FirstOrDefault()?.Name ?? Culture.ComparisonProgress.Step_LoadingDocuments;
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        // Safe to call more than once; a repeat call removes no handlers.
        if (_isDisposed)
        {
            return;
        }

        _isDisposed = true;

        // Unsubscribe from step changes
        foreach (var step in _steps)
        {
            step.PropertyChanged -= OnStepChanged;
        }

        GC.SuppressFinalize(this);
    }
}
