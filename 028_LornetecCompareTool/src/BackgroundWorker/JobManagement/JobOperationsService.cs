/*
 * Serves as a front for job status, cancellation, export, viewer launch, changes data and
 * comparison launch, handing each request to one of four helper services it builds itself from the
 * injected dependencies. All four helpers share the single JobTracker passed in, so they see the
 * same set of jobs. The status and cancel calls run here directly against that tracker. Both turn
 * any exception into an Error result rather than letting it escape to the caller. The remaining
 * public methods only pass their arguments through to a helper.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lornetec.CompareTool.BackgroundWorker.Models;
using Lornetec.CompareTool.Exporters;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonPostProcessors;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.BackgroundWorker.JobManagement.Enhancement;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Core;
using Lornetec.CompareTool.CustomControls.DisplayStep;
using Lornetec.CompareTool.SettingsUi;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.CompareTool.Profiles;
using Lornetec.CompareTool.Exporters.Composition;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.Activation;
using ElraVan.WebHost;
using Lornetec.Dms;
using Lornetec.Ioc;
using Lornetec.CompareTool.InputFile;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.Utilities.NetFramework.Windows;
using log4net;

namespace Lornetec.CompareTool.BackgroundWorker.JobManagement;

/// <summary>
/// Service responsible for job lifecycle operations (status, cancellation, viewer launch)
/// </summary>
public class JobOperationsService
{
    /// <summary>
    /// Shared job registry; the same instance is handed to the export, viewer and changes helpers
    /// so their view of jobs stays consistent with the status and cancel calls made here.
    /// </summary>
    private readonly JobTracker jobManager;
    private readonly JobExportService jobExportService;
    private readonly JobViewerService jobViewerService;
    private readonly JobChangesService jobChangesService;
    private readonly BackgroundComparisonService backgroundComparisonService;
    private static readonly ILog log = LogManager.GetLogger(typeof(JobOperationsService));

    /// <summary>
    /// Most parameters are not stored on this class; they exist only to be forwarded to the helper
    /// services created below.
    /// </summary>
    public JobOperationsService(
        JobTracker jobManager,
        IEnumerable<IOutputExporter> outputExporters,
        IPostProcessor<SideBySidePdfComparisonResult> sbsPostProcessor,
        IPostProcessor<DocxRedlineComparisonResult> redlinePostProcessor,
        IPostProcessor<PptxRedlineComparisonResult> pptxPostProcessor,
        IPostProcessor<XlsxRedlineComparisonResult> xlsxPostProcessor,
        IShellManager shellManager,
        DocxViewerPdfTask.Factory docxViewerPdfTaskFactory,
        ArtifactCoordinatorService artifactCoordinator,
        IDesktopSettingsProvider desktopSettingsProvider, 
        Func<LicensedFeatures> licensedFeatures, 
        ITempFileFactory tempFileFactory,
        FilesZipper filesZipper,
        IRedlineProfilesService redlineProfilesService,
        SummaryPageGenerator summaryPageGenerator,
        ExportAdditionalPagesComposer summaryProcessor,
        IRunnersService runnersService,
        ExportOutputGenerator exportOutputGenerator,
        IDispatcherWrapper dispatcher,
        IocContainer container,
        InputPasswordProvider inputPasswordProvider,
        IInputResourceIdentifierResolverService resourceResolverService)
    {
        this.jobManager = jobManager;
        // Export helper gets the exporters, zipping, summary-page and dispatcher dependencies; it
        // serves both next-step category lookup and multi-export.
        this.jobExportService = new JobExportService(jobManager, outputExporters, artifactCoordinator, 
            desktopSettingsProvider, licensedFeatures, tempFileFactory, filesZipper, summaryPageGenerator, 
            summaryProcessor, runnersService, exportOutputGenerator, dispatcher);
        
        // Get enhancement services from artifact coordinator for JobViewerService
        var enhancementServices = artifactCoordinator.GetEnhancementServices();
        
        // Must come after GetEnhancementServices, since the viewer helper takes those services
        // from the artifact coordinator as a constructor argument.
        this.jobViewerService = new JobViewerService(jobManager, shellManager, sbsPostProcessor, 
            redlinePostProcessor, pptxPostProcessor, xlsxPostProcessor, 
            docxViewerPdfTaskFactory, artifactCoordinator, enhancementServices, container);
        // Changes helper needs only the tracker, reading per-job changes data from it.
        this.jobChangesService = new JobChangesService(jobManager);
        // Launch helper does not receive the JobTracker, unlike the other three.
        this.backgroundComparisonService = new BackgroundComparisonService(
            redlineProfilesService, inputPasswordProvider, container, resourceResolverService, desktopSettingsProvider);
    }

    /// <summary>
    /// Checks the status of a background comparison job
    /// </summary>
    public BackgroundJobStatusResult GetJobStatus(string jobId)
    {
        try
        {
            log.Debug($"Getting status for job: {jobId}");

            // Lookup by id; an unknown id yields null, handled just below.
            var job = jobManager.GetJob(jobId);
            
            if (job == null)
            {
                log.Warn($"Job {jobId} not found in JobManager");
                // A missing job is reported as a NotFound result, not an exception, so callers can
                // tell "no such job" apart from a query failure.
                return BackgroundJobStatusResult.NotFound(jobId);
            }

            log.Debug($"Found job {jobId} with status: {job.Status} ({job.ProgressPercentage}%)");

            // Get estimated time for current step
            int? currentStepEstimateMs = null;
            DateTime? currentStepStartTime = null;
            
            // Step timing is filled only while a current step name is set; with no current step
            // both estimate and start time stay null.
            if (!string.IsNullOrEmpty(job.CurrentStep))
            {
                // Steps are matched by name and the first match wins, so duplicate step names
                // always take the earlier step's estimate.
                var currentDisplayStep = job.Steps.FirstOrDefault(s => s.Name == job.CurrentStep);
                if (currentDisplayStep != null)
                {
                    // The TimeSpan is cast to whole milliseconds, dropping any fraction; for
                    // example 1500.7 ms becomes 1500.
                    currentStepEstimateMs = (int)currentDisplayStep.TimeEstimate.TotalMilliseconds;
                }
                // Copied even when no step matched by name, so a status can carry a start time
                // with a null estimate.
                currentStepStartTime = job.CurrentStepStartTime;
            }

            // Job-centric status result with enhanced progress information
            var status = new BackgroundJobStatus
            {
                JobId = job.JobId,
                Status = job.Status.ToStringValue(),
                ProgressPercentage = job.ProgressPercentage,
                ProgressMessage = job.ProgressMessage,
                CurrentStep = job.CurrentStep,
                CurrentStepEstimateMs = currentStepEstimateMs,
                CurrentStepStartTime = currentStepStartTime,
                ErrorMessage = job.ErrorMessage,
                ErrorCode = null,
                ErrorDetails = null,
                CreatedAt = job.CreatedAt,
                CompletedAt = job.CompletedAt,
                ComparisonType = job.ComparisonType?.ToUrlFormat(),
                ResultFiles = job.ResultFiles.ToDictionary(kvp => kvp.Key.ToStringValue(), kvp => kvp.Value), // Convert enum keys to strings
                ChangesJsonPath = job.ChangesJsonPath // Legacy support
            };

            // Error code and details are always null on this path; ResultFiles keys are the enum
            // keys turned into strings by ToStringValue.
            return BackgroundJobStatusResult.Success(status);
        }
        catch (Exception ex)
        {
            // Any failure while reading or mapping the job, such as in ToUrlFormat or
            // ToDictionary, lands here.
            log.Error("Error getting job status: " + ex.Message, ex);
            // The exception message is folded into the result text so the caller receives it
            // without a thrown exception.
            return BackgroundJobStatusResult.Error("Job status query failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Cancels a background comparison job
    /// </summary>
    public BackgroundJobCancelResult CancelJob(string jobId)
    {
        try
        {
            log.Debug($"Cancelling job: {jobId}");

            // Success is reported whenever this call returns without throwing; nothing from the
            // tracker is checked, and the result carries only the job id.
            jobManager.CancelJob(jobId);

            // Job-centric cancellation result  
            return BackgroundJobCancelResult.Success(jobId);
        }
        catch (Exception ex)
        {
            log.Error("Error cancelling job: " + ex.Message, ex);
            // Failures come back as an Error result with the exception message appended.
            return BackgroundJobCancelResult.Error("Job cancellation failed: " + ex.Message);
        }
    }
    
    /// <summary>
    /// Gets next step category data (icons and inventories) for UI rendering
    /// </summary>
    public INextStepCategory[] GetNextStepCategories(string jobId)
    {
        // No wrapping here; any exception from the export helper reaches the caller unchanged.
        return jobExportService.GetNextStepCategories(jobId);
    }
    
    /// <summary>
    /// Executes multi-export using Next Step category selections 
    /// </summary>
    public async Task<BackgroundJobMultiExportResult> ExecuteJobMultiExport(string jobId, string categoryId, string[] optionIds, 
        string[] optionFileExtensions, string[] optionFileNames, string[] configItemIds, string[] configItemValues, bool zipOutput)
    {
        log.Info($"ExecuteJobMultiExport called for job {jobId}, category: {categoryId}");
        // The option, file-extension, file-name and config arrays are passed through as given;
        // ConfigureAwait(false) lets the continuation run off the caller's context.
        var result = await jobExportService.ExecuteJobMultiExport(jobId, categoryId, optionIds, 
            optionFileExtensions, optionFileNames, configItemIds, configItemValues, zipOutput).ConfigureAwait(false);
        // IsSuccess is logged so success and failure of the export both show in the info log.
        log.Info($"ExecuteJobMultiExport completed for job {jobId}, IsSuccess: {result.IsSuccess}");
        return result;
    }

    /// <summary>
    /// Launches native viewer from a completed background job (job-centric approach)
    /// </summary>
    public async Task<BackgroundJobViewerResult> OpenViewerForJob(string jobId)
    {
        // Viewer launch, including choosing the post-processor for the comparison type, is left
        // entirely to the viewer helper.
        return await jobViewerService.OpenViewerForJob(jobId);
    }

    /// <summary>
    /// Launches a background comparison job (async version that returns immediately)
    /// </summary>
    public async Task<BackgroundJobLaunchResult> LaunchBackgroundComparisonAsync(IComparisonLauncherParams launcherParams) {
        // The synchronous LaunchBackgroundComparison below blocks on this same task via
        // GetAwaiter().GetResult(), so both entry points share this one path.
        return await backgroundComparisonService.LaunchBackgroundComparisonAsync(launcherParams);
    }

    /// <summary>
    /// Launches a background comparison using the provided launcher parameters (legacy sync version)
    /// </summary>
    public BackgroundJobLaunchResult LaunchBackgroundComparison(IComparisonLauncherParams launcherParams) 
    {
        // For backward compatibility, call the async version synchronously
        return LaunchBackgroundComparisonAsync(launcherParams).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Gets changes data for a specific background job
    /// </summary>
    public BackgroundJobChangesDataResult GetJobChangesData(string jobId)
    {
        return jobChangesService.GetJobChangesData(jobId);
    }


}
