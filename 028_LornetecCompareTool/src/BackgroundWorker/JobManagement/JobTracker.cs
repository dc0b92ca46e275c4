using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Lornetec.CompareTool.BackgroundWorker.JobManagement.Enhancement;
using Lornetec.CompareTool.ComparisonDisplay.Services;
using Lornetec.CompareTool.ComparisonProgress;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.Exporters.Configuration;
using Lornetec.CompareRunner;
using ElraVan.WebHost;
using Lornetec.Dms;
using log4net;

namespace Lornetec.CompareTool.BackgroundWorker.JobManagement;

/// <summary>
/// Service to track background comparison jobs and their progress
/// </summary>
public class JobTracker
{
    /// <summary>
    /// Keyed by job id; every public method looks jobs up here, so an id that was never added or
    /// has been removed is silently ignored by the update methods.
    /// </summary>
    private readonly ConcurrentDictionary<string, BackgroundComparisonJob> _jobs = new();
    private static readonly ILog Log = LogManager.GetLogger(typeof(JobTracker));
    private readonly JobResultManager _resultManager;
    private readonly JobCleanupService _cleanupService;
    private readonly JobFileAccessTracker _fileAccessTracker;
    private readonly IExportOptionsBuilder _nextStepsService;

    public JobTracker(IExportOptionsBuilder nextStepsConfigurationService, IIdealDataService? idealDataService = null)
    {
        _nextStepsService = nextStepsConfigurationService;
        _resultManager = new JobResultManager(idealDataService);
        _cleanupService = new JobCleanupService();
        _fileAccessTracker = new JobFileAccessTracker();
    }

    public void AddJob(string jobId, ComparisonContext? context = null,
        PreprocessedComparisonContext? enrichedContext = null)
    {
        var job = new BackgroundComparisonJob
        {
            JobId = jobId,
            ComparisonContext = context,
            CreatedAt = DateTime.UtcNow,
            Status = JobStatus.Queued
        };

        // Extract comparison type from context settings
        if (context?.Settings?.OutputType != null)
        {
            job.ComparisonType = MapCompareOutputToBackgroundType(context.Settings.OutputType);
            Log.Info($"Set comparison type for job {jobId}: {job.ComparisonType} (from OutputType: {context.Settings.OutputType})");
        }
        else
        {
            Log.Warn($"No OutputType found in context for job {jobId}");
        }

        // If enriched context is available, update document metadata
        if (enrichedContext != null)
        {
            _resultManager.PreserveDocumentMetadata(job, enrichedContext);
            Log.Info($"Added background job with enriched metadata to tracking: {jobId}");
        }
        else
        {
            Log.Info($"Added background job to tracking: {jobId}");
        }

        // TryAdd keeps the first job for an id, so adding a duplicate id leaves the existing job
        // and its progress untouched and the new job is discarded.
        _jobs.TryAdd(jobId, job);
        Log.Info($"Total background jobs being tracked: {_jobs.Count}");
    }

    public void EnrichJobMetadata(string jobId, PreprocessedComparisonContext enrichedContext)
    {
        if (_jobs.TryGetValue(jobId, out var job))
        {
            _resultManager.PreserveDocumentMetadata(job, enrichedContext);
            Log.Info($"Enriched metadata for background job: {jobId}");
        }
        else
        {
            Log.Warn($"Cannot enrich metadata - background job not found: {jobId}");
        }
    }

    public BackgroundComparisonJob? GetJob(string jobId)
    {
        if (_jobs.TryGetValue(jobId, out var job))
        {
            // Reading a job counts as an access for the file access tracker, which also happens
            // through GetNextStepCategories.
            _fileAccessTracker.MarkJobAccessed(jobId);
            return job;
        }
        return null;
    }

    public IEnumerable<BackgroundComparisonJob> GetAllJobs()
    {
        // Returns a snapshot list so callers can enumerate while jobs are being added or removed.
        return _jobs.Values.ToList();
    }

    public void UpdateJobProgress(string jobId, int percentage, string? message = null, string? step = null)
    {
        if (_jobs.TryGetValue(jobId, out var job))
        {
            // Clamped to 0..100 before storing, so a caller passing 150 records 100 and one
            // passing -5 records 0.
            job.ProgressPercentage = Math.Max(0, Math.Min(100, percentage));
            if (message != null)
                job.ProgressMessage = message;
                
            // The step start time is reset only when the step name actually changes, so repeated
            // progress calls for the same step keep the original start time.
            if (step != null && step != job.CurrentStep)
            {
                job.CurrentStep = step;
                job.CurrentStepStartTime = DateTime.UtcNow;
                Log.Debug($"Job {jobId} step changed to '{step}' at {job.CurrentStepStartTime:O}");
            }

            // Update status based on progress
            if (percentage >= 100)
            {
                job.Status = JobStatus.Completed;
                job.CompletedAt = DateTime.UtcNow;
                Log.Info($"Background job completed: {jobId}");
            }
            else if (job.Status == JobStatus.Queued)
            {
                job.Status = JobStatus.Processing;
                Log.Info($"Background job started processing: {jobId}");
            }
            
            Log.Debug($"Updated progress for job {jobId}: {percentage}% - {message}");
        }
    }

    public void FailJob(string jobId, string errorMessage)
    {
        if (_jobs.TryGetValue(jobId, out var job))
        {
            // Status is set unconditionally, so a completed or cancelled job can still be marked
            // failed.
            job.Status = JobStatus.Failed;
            job.ErrorMessage = errorMessage;
            job.CompletedAt = DateTime.UtcNow;
            Log.Error($"Background job failed: {jobId} - {errorMessage}");
        }
    }
    
    public void CancelJob(string jobId)
    {
        if (_jobs.TryGetValue(jobId, out var job))
        {
            // Status is set unconditionally, so cancelling also overrides a completed or failed
            // status.
            job.Status = JobStatus.Cancelled;
            job.CompletedAt = DateTime.UtcNow;
            Log.Info($"Background job cancelled: {jobId}");
        }
    }
    
    /// <summary>
    /// Collects and stores result data from a completed comparison
    /// </summary>
    public void CollectResultData(string jobId, IComparisonResult comparisonResult)
    {
        if (!_jobs.TryGetValue(jobId, out var job))
            return;
            
        // Extract and store comparison metadata with job ID for idealization
        _resultManager.CollectResultData(job, comparisonResult, jobId);
        
        // Register all result files with file access tracker
        var resultFiles = job.ResultFiles.Values.Where(p => !string.IsNullOrEmpty(p));
        foreach (var filePath in resultFiles)
        {
            _fileAccessTracker.RegisterJobFile(jobId, filePath);
        }
    }

    private static BackgroundComparisonType? MapCompareOutputToBackgroundType(ComparisonOutput outputType)
    {
        return outputType switch
        {
            ComparisonOutput.Redline => BackgroundComparisonType.Redline,
            ComparisonOutput.TrackChangesWord => BackgroundComparisonType.TrackChanges,
            ComparisonOutput.Lornetec => BackgroundComparisonType.SideBySide,
            ComparisonOutput.RedlineDocx => BackgroundComparisonType.Redline, // Default upload to redline
            _ => null
        };
    }
    
    /// <summary>
    /// Manually triggers cleanup of old jobs (public method for external cleanup services)
    /// </summary>
    /// <param name="maxAge">Maximum age for cleanup</param>
    /// <returns>Number of jobs cleaned up</returns>
    public int CleanupOldJobs(TimeSpan maxAge)
    {
        return _cleanupService.CleanupOldJobs(_jobs, maxAge);
    }

    /// <summary>
    /// Removes a job from tracking and its associated file access tracking
    /// </summary>
    public bool RemoveJob(string jobId)
    {
        // File tracking is dropped even when the job id is unknown; the return value reports only
        // whether the job itself was removed.
        _fileAccessTracker.UnregisterJob(jobId);
        return _cleanupService.RemoveJob(_jobs, jobId);
    }

    /// <summary>
    /// Gets the next step categories for a completed job using NextStepsConfigurationService
    /// </summary>
    /// <param name="jobId">The ID of the background comparison job</param>
    /// <param name="outputExporters">Output exporters from AppState</param>
    /// <param name="enhancementServices">Optional enhancement services for metadata enrichment</param>
    /// <returns>Array of next step categories or empty if job not found/compatible</returns>
    public INextStepCategory[] GetNextStepCategories(string jobId, IEnumerable<IOutputExporter> outputExporters, IEnumerable<IComparisonEnhancementService>? enhancementServices = null)
    {
        var job = GetJob(jobId);
        if (job == null)
            return Array.Empty<INextStepCategory>();

        return _resultManager.GetNextStepCategories(job, outputExporters, _nextStepsService, enhancementServices);
    }

    /// <summary>
    /// Gets job statistics for monitoring and debugging
    /// </summary>
    public JobCollectionStats GetJobStats()
    {
        return _cleanupService.GetJobStats(_jobs);
    }

}
