using System.IO;
using System.Reactive.Linq;
using Autofac.Core;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonPostProcessors;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.Core;
using Lornetec.CompareTool.Ioc;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.Ioc;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.CompareTool.BackgroundWorker.JobManagement.Enhancement;
using log4net;
using Lornetec.CompareTool.ComparisonPostProcessors.InteractivePostProcessors;

namespace Lornetec.CompareTool.BackgroundWorker.JobManagement
{
  /// <summary>
  /// Service for opening background job results in the desktop viewer.
  /// </summary>
  public class JobViewerService
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof(JobViewerService));

    private readonly JobTracker _jobManager;
    private readonly IShellManager _shellManager;
    private readonly IPostProcessor<SideBySidePdfComparisonResult> _sbsPostProcessor;
    private readonly IPostProcessor<DocxRedlineComparisonResult> _redlinePostProcessor;
    private readonly IPostProcessor<PptxRedlineComparisonResult> _pptxPostProcessor;
    private readonly IPostProcessor<XlsxRedlineComparisonResult> _xlsxPostProcessor;
    private readonly DocxViewerPdfTask.Factory _docxViewerPdfTaskFactory;
    private readonly ArtifactCoordinatorService _artifactCoordinator;
    private readonly IEnumerable<IComparisonEnhancementService> _enhancementServices;
    private readonly IocContainer _container;

    public JobViewerService(
      JobTracker jobManager,
      IShellManager shellManager,
      IPostProcessor<SideBySidePdfComparisonResult> sbsPostProcessor,
      IPostProcessor<DocxRedlineComparisonResult> redlinePostProcessor,
      IPostProcessor<PptxRedlineComparisonResult> pptxPostProcessor,
      IPostProcessor<XlsxRedlineComparisonResult> xlsxPostProcessor,
      DocxViewerPdfTask.Factory docxViewerPdfTaskFactory,
      ArtifactCoordinatorService artifactCoordinator,
      IEnumerable<IComparisonEnhancementService> enhancementServices,
      IocContainer container)
    {
      _jobManager = jobManager;
      _shellManager = shellManager;
      _sbsPostProcessor = sbsPostProcessor;
      _redlinePostProcessor = redlinePostProcessor;
      _pptxPostProcessor = pptxPostProcessor;
      _xlsxPostProcessor = xlsxPostProcessor;
      _docxViewerPdfTaskFactory = docxViewerPdfTaskFactory;
      _artifactCoordinator = artifactCoordinator;
      _enhancementServices = enhancementServices;
      _container = container;
    }

    /// <summary>
    /// Opens the viewer for a completed background job.
    /// </summary>
    /// <param name="jobId">The ID of the job to open.</param>
    /// <returns>Result indicating success or failure.</returns>
    public async Task<BackgroundJobViewerResult> OpenViewerForJob(string jobId)
    {
      try
      {
        Log.Info($"OpenViewerForJob called for job {jobId}");

        var job = _jobManager.GetJob(jobId);
        if (job == null)
        {
          Log.Warn($"Job {jobId} not found in JobManager");
          return BackgroundJobViewerResult.NotFound(jobId);
        }

        Log.Debug($"Job {jobId} found with status: {job.Status}, type: {job.ComparisonType}");

        if (job.Status != JobStatus.Completed)
        {
          Log.Warn($"Job {jobId} is not completed (status: {job.Status})");
          return BackgroundJobViewerResult.Error($"Job {jobId} is not completed (status: {job.Status})");
        }

        if (job.ComparisonResult == null)
        {
          Log.Error($"Job {jobId} has no comparison result available");
          return BackgroundJobViewerResult.Error($"Job {jobId} has no comparison result available");
        }

        Log.Info($"Job {jobId} is ready for viewer opening - Status: {job.Status}, Type: {job.ComparisonType}, Result Type: {job.ComparisonResult.GetType().Name}");

        Log.Info($"Job {jobId} - Original Context Settings: OutputType={job.ComparisonContext?.Settings?.OutputType}, Descriptor={job.ComparisonContext?.Settings?.Descriptor?.ComparisonType}");

        await _artifactCoordinator.EnsureViewerArtifacts(job);

        // Open in viewer
        var success = await OpenComparisonResultInViewerAsync(job);
        if (!success)
        {
          Log.Error($"OpenComparisonResultInViewerAsync returned false for job {jobId}");
          return BackgroundJobViewerResult.Error("Failed to open viewer");
        }

        Log.Info($"Successfully opened viewer for job {jobId}");
        return BackgroundJobViewerResult.Success(jobId);
      }
      catch (Exception ex)
      {
        Log.Error($"Exception in OpenViewerForJob for job {jobId}: {ex.Message}", ex);
        return BackgroundJobViewerResult.Error($"Failed to open viewer: {ex.Message}");
      }
    }

    /// <summary>
    /// Opens the comparison result in the desktop viewer based on the result's actual type.
    /// </summary>
    private async Task<bool> OpenComparisonResultInViewerAsync(BackgroundComparisonJob job)
    {
      if (job.ComparisonResult == null)
      {
        Log.Error($"Cannot open viewer for job {job.JobId}: No comparison result available");
        return false;
      }

      try
      {
        Log.Info($"OpenComparisonResultInViewerAsync called for job {job.JobId} ({job.ComparisonType})");
        Log.Debug($"Comparison result type: {job.ComparisonResult.GetType().Name}");

        // Check the actual result type
        switch (job.ComparisonResult)
        {
          case DocxRedlineComparisonResult redlineResult:
            Log.Info($"Processing DocxRedlineComparisonResult for job {job.JobId}");
            return await OpenDocxRedlineResultAsync(redlineResult, job);

          case PptxRedlineComparisonResult pptxResult:
            Log.Info($"Processing PptxRedlineComparisonResult for job {job.JobId}");
            return await OpenPptxRedlineResultAsync(pptxResult, job);

          case XlsxRedlineComparisonResult xlsxResult:
            Log.Info($"Processing XlsxRedlineComparisonResult for job {job.JobId}");
            // Xlsx results get no enhancement or artifact tasks; the post-processor receives the
            // stored result unchanged, and the job itself is not passed on.
            return await OpenXlsxRedlineResultAsync(xlsxResult);

          case SideBySidePdfComparisonResult sbsResult:
            Log.Info($"Processing SideBySidePdfComparisonResult for job {job.JobId}");
            // Side-by-side PDF results likewise go straight to the post-processor with no export,
            // change-list or three-pane tasks attached.
            return await OpenSideBySideResultAsync(sbsResult);

          case DocxRevisionComparisonResult revisionResult:
            // For revision results, just open the file directly
            Log.Info($"Processing DocxRevisionComparisonResult for job {job.JobId} - opening Word document directly");
            // Revision results bypass the desktop viewer entirely and are not awaited; the outcome
            // is only whether the shell start call threw.
            return OpenTrackChangesResult(revisionResult);

          default:
            Log.Error($"Unknown comparison result type for job {job.JobId}: {job.ComparisonResult.GetType().Name}");
            return false;
        }
      }
      catch (Exception ex)
      {
        Log.Error($"Exception in OpenComparisonResultInViewerAsync for job {job.JobId}: {ex.Message}", ex);
        return false;
      }
    }

    /// <summary>
    /// Creates enhancement tasks for the background job results so the viewer can track them.
    /// This prevents stuck spinners when enhancement tasks are in progress or missing.
    /// </summary>
    /// <param name="originalResult">The original comparison result</param>
    /// <param name="job">The background job context</param>
    /// <returns>A DocxRedlineComparisonResult with tasks that the viewer can track</returns>
    private async Task<DocxRedlineComparisonResult> CreateEnhancedComparisonResult(
      DocxRedlineComparisonResult originalResult, BackgroundComparisonJob job)
    {
      Log.Info($"Creating enhancement tasks for background job {job.JobId} export files");

      // Find the appropriate enhancement service for the job's result
      var enhancementService = _enhancementServices.FirstOrDefault(s => s.CanEnhance(job.ComparisonResult));
      if (enhancementService == null)
      {
        Log.Warn($"No enhancement service found for job {job.JobId} - cannot create export tasks");
        // Without a service, the result keeps whatever DOCX, PDF, change-list and three-pane tasks
        // it already had, none of which are replaced.
        return originalResult; // Return original result without enhancement tasks
      }

      // Create DOCX export task
      if (job.ResultFiles.TryGetValue(ArtifactIdentifiers.RedlineDocx, out var docxPath) &&
          !string.IsNullOrEmpty(docxPath) && File.Exists(docxPath))
      {
        // The response ids prefixed "bg-job-fake" mark tasks that wrap files already on disk, as
        // opposed to the "bg-job-real" ids produced after generation.
        Log.Info($"DOCX export exists for job {job.JobId} - creating fake completed task");
        // File exists, create fake completed task
        originalResult = originalResult with
        {
          RedlineDocxGenerationTask = Task.FromResult(new DocxRedlineResponse("bg-job-fake-docx", new ContextId(job.JobId))
          {
            RedlineFilePath = docxPath,
            RedlineBaseFilePath = docxPath
          })
        };
      }
      else
      {
        Log.Info($"DOCX export missing for job {job.JobId} - creating real enhancement task");
        // File missing - create real enhancement task
        originalResult = originalResult with { RedlineDocxGenerationTask = CreateDocxExportTask(enhancementService, job) };
      }

      // Create PDF export task
      if (job.ResultFiles.TryGetValue(ArtifactIdentifiers.RedlinePdf, out var pdfPath) &&
          !string.IsNullOrEmpty(pdfPath) && File.Exists(pdfPath))
      {
        Log.Info($"PDF export exists for job {job.JobId} - creating fake completed task");
        // File exists, create fake completed task
        originalResult = originalResult with
        {
          RedlinePdfGenerationTask = Task.FromResult(new DocxRedlinePdfResponse("bg-job-fake-pdf", new ContextId(job.JobId))
          {
            RedlinePdfFilePath = pdfPath
          })
        };
      }
      else
      {
        Log.Info($"PDF export missing for job {job.JobId} - creating real enhancement task");
        // File missing - create real enhancement task
        originalResult = originalResult with { RedlinePdfGenerationTask = CreatePdfExportTask(enhancementService, job) };
      }

      // Create ChangeList task
      var changeListTask = GetChangeListTaskAsync(originalResult, job);
      if (changeListTask != null)
      {
        originalResult = originalResult with { ChangeListGenerationTask = changeListTask };
      }

      // Create three-pane view task
      var threePaneTask = CreateThreePaneViewTask(job);
      originalResult = originalResult with { ThreePaneViewDataTask = threePaneTask };

      Log.Info($"Created enhancement tasks for background job {job.JobId} - viewer will update as tasks complete");

      return originalResult;
    }

    /// <summary>
    /// Creates a task that generates the DOCX export using the enhancement service.
    /// </summary>
    private static Task<DocxRedlineResponse> CreateDocxExportTask(
      IComparisonEnhancementService enhancementService, 
      BackgroundComparisonJob job)
    {
      // Run the enhancement service on a background task
      return Task.Run(async () =>
      {
        Log.Info($"Starting real DOCX export generation for job {job.JobId}");

        try
        {
          // Use the enhancement service to generate the real DOCX file
          await enhancementService.EnhanceForExport(
            job.ComparisonResult, 
            ArtifactIdentifiers.RedlineDocx, 
            job, 
            CancellationToken.None);

          // Check if the enhancement service successfully generated the file
          if (job.ResultFiles.TryGetValue(ArtifactIdentifiers.RedlineDocx, out var docxPath) &&
              !string.IsNullOrEmpty(docxPath) && File.Exists(docxPath))
          {
            Log.Info($"Successfully generated DOCX export for job {job.JobId}: {docxPath}");
            return new DocxRedlineResponse("bg-job-real-docx", new ContextId(job.JobId))
            {
              RedlineFilePath = docxPath,
              RedlineBaseFilePath = docxPath
            };
          }

          // Enhancement service failed to generate the file
          throw new InvalidOperationException($"Enhancement service failed to generate DOCX export for job {job.JobId}");
        }
        catch (Exception ex)
        {
          Log.Error($"Failed to generate DOCX export for job {job.JobId}: {ex.Message}", ex);
          // Rethrown so the returned task faults and the viewer observing it sees the failure
          // rather than a response with no path.
          throw;
        }
      });
    }

    /// <summary>
    /// Creates a task that generates the PDF export using the enhancement service.
    /// </summary>
    private static Task<DocxRedlinePdfResponse> CreatePdfExportTask(
      IComparisonEnhancementService enhancementService, 
      BackgroundComparisonJob job)
    {
      // Run the enhancement service on a background task
      return Task.Run(async () =>
      {
        Log.Info($"Starting real PDF export generation for job {job.JobId}");

        try
        {
          // Use the enhancement service to generate the real PDF file
          await enhancementService.EnhanceForExport(
            job.ComparisonResult, 
            ArtifactIdentifiers.RedlinePdf, 
            job, 
            CancellationToken.None);

          // Check if the enhancement service successfully generated the file
          if (job.ResultFiles.TryGetValue(ArtifactIdentifiers.RedlinePdf, out var pdfPath) &&
              !string.IsNullOrEmpty(pdfPath) && File.Exists(pdfPath))
          {
            Log.Info($"Successfully generated PDF export for job {job.JobId}: {pdfPath}");
            return new DocxRedlinePdfResponse("bg-job-real-pdf", new ContextId(job.JobId))
            {
              RedlinePdfFilePath = pdfPath
            };
          }

          // Enhancement service failed to generate the file
          throw new InvalidOperationException($"Enhancement service failed to generate PDF export for job {job.JobId}");
        }
        catch (Exception ex)
        {
          Log.Error($"Failed to generate PDF export for job {job.JobId}: {ex.Message}", ex);
          throw;
        }
      });
    }

    /// <summary>
    /// Gets or creates a change list task for the viewer.
    /// </summary>
    private static Task<DocxRedlineChangeListResponse>? GetChangeListTaskAsync(
      DocxRedlineComparisonResult originalResult, 
      BackgroundComparisonJob job)
    {
      // Check if original result already has a finished change list task
      var existingTask = originalResult.ChangeListGenerationTask;
      if (existingTask != null)
      {
        // Reading Result is only reached once the task completed successfully, so it cannot block
        // here.
        if (existingTask.IsCompleted && existingTask.IsCompletedSuccessfully && 
            File.Exists(existingTask.Result.ChangeListPath.ToString()))
        {
          return existingTask;
        }
        
        // A faulted or canceled task is passed through as is
        if (existingTask.IsFaulted || existingTask.IsCanceled)
        {
          return existingTask;
        }
      }

      // Check if change list file exists for completed jobs
      if (string.IsNullOrEmpty(job.ChangesJsonPath) || !File.Exists(job.ChangesJsonPath))
      {
        Log.Info($"No change list available for job {job.JobId} - Changed Pages will stay in 'Determining...' for this viewer session");
        return null;
      }

      // The clauses file is optional; when absent the response carries a null ClausesPath rather
      // than failing.
      var clausesPath = !string.IsNullOrEmpty(job.ClausesJsonPath) && File.Exists(job.ClausesJsonPath)
        ? new FilePath(job.ClausesJsonPath)
        : null;

      // Create completed task with change list for this viewer session
      var fakeChangeListTask = Task.FromResult(new DocxRedlineChangeListResponse("bg-job-fake-changelist", new ContextId(job.JobId))
      {
        ChangeListPath = new FilePath(job.ChangesJsonPath),
        ChangedPageIndices = (IReadOnlyList<int>)job.ChangedPagesList ?? Array.Empty<int>(),
        ClausesPath = clausesPath
      });
      
      return fakeChangeListTask;
    }

    private async Task<bool> OpenDocxRedlineResultAsync(DocxRedlineComparisonResult redlineResult, BackgroundComparisonJob job)
    {
      try
      {
        Log.Info($"Opening redline result - using viewer PDF already generated by enhancement service");

        // Use the viewer PDF the enhancement service generated or chose for the job
        var viewerPdfPath = job.ViewerPdfPath;
        if (string.IsNullOrEmpty(viewerPdfPath) || !File.Exists(viewerPdfPath))
        {
          Log.Error($"Viewer PDF not found for job {job.JobId} - expected at {viewerPdfPath}");
          return false;
        }

        Log.Info($"Using existing viewer PDF for job {job.JobId}: {viewerPdfPath}");

        // Create viewer response with the existing PDF
        var viewerPdfResponse = new DocxViewerPdfResponse("bg-job-viewer-pdf", new ContextId(job.JobId))
        {
          ViewerPdfFilePath = viewerPdfPath,
          IsPreview = false
        };

        // Create an observable that immediately returns the viewer PDF response
        var viewerPdfTask = Observable.Return(viewerPdfResponse);

        // Ensure comparison result has a viewer PDF generation task so viewer code paths recognize it
        var redlineWithTask = await CreateEnhancedComparisonResult(redlineResult, job);
        redlineWithTask = redlineWithTask with { ViewerPdfGenerationTask = viewerPdfTask };

        // Compute view configuration
        if (_redlinePostProcessor.Run(redlineWithTask) is not ViewerPostProcessorResult viewerResult)
        {
          Log.Error("Post-processor returned null or invalid configuration for redline result");
          return false;
        }

        // Suppress global Refresh button
        viewerResult.Config.ShowRefreshComparisonButton = false;

        // Open the compare view
        _shellManager.OpenCompareView(
          redlineWithTask,
          viewerResult.ComparisonTempFilesSet,
          viewerResult.Config,
          null,
          null
        );

        Log.Info("Viewer opening initiated for redline result");
        
        // Small delay to give the viewer time to start loading
        await Task.Delay(2000);
        
        Log.Info($"Successfully opened redline result via IShellManager");
        return true;
      }
      catch (Exception ex)
      {
        Log.Error($"Exception in OpenRedlineResultAsync: {ex.Message}", ex);
        return false;
      }
    }

    private async Task<bool> OpenPptxRedlineResultAsync(PptxRedlineComparisonResult pptxResult, BackgroundComparisonJob job)
    {
      try
      {
        Log.Info($"Opening PowerPoint redline result for job {job.JobId}");

        // First, ensure the PPTX viewer PDF artifact is generated
        var pptxEnhancementService = _enhancementServices.FirstOrDefault(s => s.CanEnhance(pptxResult));
        var enhancedPptxResult = pptxResult;
        
        // Wait for the viewer PDF generation task to complete if needed
        if (pptxEnhancementService is PptxRedlineEnhancementService pptxService)
        {
          Log.Info($"Ensuring viewer PDF exists for PPTX background job {job.JobId}");
          // Awaited before opening, so a slow PPTX-to-PDF conversion delays the viewer rather than
          // showing progress inside it.
          var viewerResponse = await pptxService.EnsurePptxViewerPdfArtifact(pptxResult, job, CancellationToken.None);
          
          // Update the result with the generated viewer PDF response
          if (viewerResponse != null)
          {
            enhancedPptxResult = pptxResult with { ViewerPdfResponse = viewerResponse };
            Log.Info($"Updated PPTX result with viewer PDF response for job {job.JobId}");
          }
          else
          {
            Log.Warn($"Viewer PDF response is null for job {job.JobId} - viewer may show spinners");
          }
        }

        // Compute view configuration
        if (_pptxPostProcessor.Run(enhancedPptxResult) is not ViewerPostProcessorResult viewerResult)
        {
          Log.Error("Post-processor returned null or invalid configuration for PPTX result");
          return false;
        }

        // Suppress global Refresh button
        viewerResult.Config.ShowRefreshComparisonButton = false;

        // Open the compare view
        _shellManager.OpenCompareView(
          enhancedPptxResult,
          viewerResult.ComparisonTempFilesSet,
          viewerResult.Config,
          null,
          null
        );

        Log.Info("Viewer opening initiated for PPTX result");
        
        // Small delay to give the viewer time to start loading
        await Task.Delay(2000);
        
        Log.Info("Successfully opened PPTX result via IShellManager");
        return true;
      }
      catch (Exception ex)
      {
        Log.Error($"Exception in OpenPptxRedlineResultAsync: {ex.Message}", ex);
        return false;
      }
    }

    private async Task<bool> OpenXlsxRedlineResultAsync(XlsxRedlineComparisonResult xlsxResult)
    {
      try
      {
        Log.Info($"Opening Excel redline result");

        // Compute view configuration
        if (_xlsxPostProcessor.Run(xlsxResult) is not ViewerPostProcessorResult viewerResult)
        {
          Log.Error("Post-processor returned null or invalid configuration for XLSX result");
          return false;
        }

        // Suppress global Refresh button
        viewerResult.Config.ShowRefreshComparisonButton = false;

        // Open the compare view
        _shellManager.OpenCompareView(
          xlsxResult,
          viewerResult.ComparisonTempFilesSet,
          viewerResult.Config,
          null,
          null
        );

        Log.Info("Viewer opening initiated for XLSX result");
        
        // Small delay to give the viewer time to start loading
        await Task.Delay(2000);
        
        Log.Info($"Successfully opened XLSX result via IShellManager");
        return true;
      }
      catch (Exception ex)
      {
        Log.Error($"Exception in OpenXlsxRedlineResultAsync: {ex.Message}", ex);
        return false;
      }
    }

    private async Task<bool> OpenSideBySideResultAsync(SideBySidePdfComparisonResult sbsResult)
    {
      try
      {
        Log.Info($"Opening side-by-side PDF result");

        // Compute view configuration
        if (_sbsPostProcessor.Run(sbsResult) is not ViewerPostProcessorResult viewerResult)
        {
          Log.Error("Post-processor returned null or invalid configuration for SBS result");
          return false;
        }

        // Suppress global Refresh button
        viewerResult.Config.ShowRefreshComparisonButton = false;

        // Open the compare view
        _shellManager.OpenCompareView(
          sbsResult,
          viewerResult.ComparisonTempFilesSet,
          viewerResult.Config,
          null,
          null
        );

        Log.Info("Viewer opening initiated for SBS result");
        
        // Small delay to give the viewer time to start loading
        await Task.Delay(2000);
        
        Log.Info($"Successfully opened SBS result via IShellManager");
        return true;
      }
      catch (Exception ex)
      {
        Log.Error($"Exception in OpenSideBySideResultAsync: {ex.Message}", ex);
        return false;
      }
    }

    private static bool OpenTrackChangesResult(DocxRevisionComparisonResult revisionResult)
    {
      try
      {
        Log.Debug("OpenTrackChangesResult called");
        var wordDocumentPath = revisionResult.Response.RevisionDocxFilePath;
        Log.Debug($"Track changes Word document path: {wordDocumentPath}");

        // Check if file exists
        if (!wordDocumentPath.Exists)
        {
          Log.Error($"Track changes result file not found: {wordDocumentPath}");
          return false;
        }

        // Ensure safe path for Office applications
        var safePath = Exporters.ExporterUtils.EnsureSafePathForOfficeApp(wordDocumentPath);
        Log.Info($"Opening Word document: {safePath} (original: {wordDocumentPath})");

        // Let the operating system handle opening with Word
        var processInfo = new System.Diagnostics.ProcessStartInfo
        {
          FileName = safePath,
          UseShellExecute = true
        };

        // The started process is not awaited or tracked, so a failure inside the opened
        // application is not reported back.
        System.Diagnostics.Process.Start(processInfo);
        Log.Info($"Word document process started successfully: {safePath}");
        return true;
      }
      catch (Exception ex)
      {
        Log.Error($"Exception in OpenTrackChangesResult: {ex.Message}", ex);
        return false;
      }
    }

    /// <summary>
    /// Generates the three-pane artifacts for a job, or returns the cached ones if present.
    /// Returns null if they cannot be generated.
    /// </summary>
    private async Task<DocxThreePaneViewResponse?> GenerateThreePaneArtifactsAsync(
      BackgroundComparisonJob job,
      CancellationToken cancellationToken)
    {
      // The cache check is tried first, so previously generated files are reused even when the
      // comparison context is no longer available.
      if (AreThreePaneArtifactsCached(job))
      {
        Log.Info($"Three-pane artifacts already cached for job {job.JobId}");
        return CreateCachedThreePaneResponse(job);
      }

      if (job.ComparisonContext == null || job.ComparisonResult == null)
      {
        Log.Warn($"No comparison context or result available for job {job.JobId} - cannot generate three-pane artifacts");
        return null;
      }

      // The factory receives the result's own context, while the child scope is built from the
      // job's context; both must be present, as checked above.
      var comparisonContext = job.ComparisonResult.Ctx;

      try
      {
        Log.Info($"Generating three-pane artifacts on-demand for job {job.JobId}");

        // Check if we have the necessary artifacts
        var redlinePdfPath = job.ViewerPdfPath;
        if (string.IsNullOrEmpty(redlinePdfPath) || !File.Exists(redlinePdfPath))
        {
          Log.Warn($"Redline PDF not available for job {job.JobId} - cannot generate three-pane artifacts");
          return null;
        }

        // Create IoC container with comparison context (same pattern as bottom pane)
        var module = new ComparisonExecutionContextModule(job.ComparisonContext, null);
        // The child scope is disposed when this method returns, after the awaited run finishes, so
        // resolved services do not outlive generation.
        using var container = _container.StartChildScope(module);

        // Generate three-pane artifacts using the same task as bottom pane
        var threePaneTask = container.Resolve<DocxThreePaneViewTask.Factory>();
        var result = await threePaneTask(comparisonContext, cancellationToken)
          .Run(new FilePath(redlinePdfPath));

        // Cache the generated artifacts in the job's ResultFiles for future requests
        job.ResultFiles[ArtifactIdentifiers.OriginalPdf] = result.OriginalPdf.ToString();
        job.ResultFiles[ArtifactIdentifiers.RevisedPdf] = result.ModifiedPdf.ToString();
        job.ResultFiles[ArtifactIdentifiers.OriginalToRevisionScrollmap] = result.OriginalToRevisionScrollMap;
        job.ResultFiles[ArtifactIdentifiers.ModifiedToRevisionScrollmap] = result.ModifiedToRevisionScrollMap;

        Log.Info($"Successfully generated and cached three-pane artifacts for job {job.JobId}");
        Log.Info($"  Original PDF: {result.OriginalPdf}");
        Log.Info($"  Modified PDF: {result.ModifiedPdf}");
        Log.Info($"  Original scrollmap: {result.OriginalToRevisionScrollMap}");
        Log.Info($"  Modified scrollmap: {result.ModifiedToRevisionScrollMap}");

        return result;
      }
      catch (Exception ex)
      {
        Log.Error($"Failed to generate three-pane artifacts for job {job.JobId}: {ex.Message}", ex);
        // Exceptions are swallowed into null so the caller can substitute an empty response
        // instead of faulting the viewer task.
        return null;
      }
    }

    /// <summary>
    /// Checks if the three-pane artifacts are already cached from normal bottom pane operation.
    /// </summary>
    private static bool AreThreePaneArtifactsCached(BackgroundComparisonJob job)
    {
      // Every key is checked before any indexer access, and the && short-circuits, so the indexers
      // below never throw for a missing key.
      return job.ResultFiles.ContainsKey(ArtifactIdentifiers.OriginalPdf) &&
             job.ResultFiles.ContainsKey(ArtifactIdentifiers.RevisedPdf) &&
             job.ResultFiles.ContainsKey(ArtifactIdentifiers.OriginalToRevisionScrollmap) &&
             job.ResultFiles.ContainsKey(ArtifactIdentifiers.ModifiedToRevisionScrollmap) &&
             File.Exists(job.ResultFiles[ArtifactIdentifiers.OriginalPdf]) &&
             File.Exists(job.ResultFiles[ArtifactIdentifiers.RevisedPdf]) &&
             File.Exists(job.ResultFiles[ArtifactIdentifiers.OriginalToRevisionScrollmap]) &&
             File.Exists(job.ResultFiles[ArtifactIdentifiers.ModifiedToRevisionScrollmap]);
    }

    /// <summary>
    /// Creates a task that provides the three-pane artifacts, or an empty response if they cannot be generated.
    /// </summary>
    private Task<DocxThreePaneViewResponse> CreateThreePaneViewTask(BackgroundComparisonJob job)
    {
      return Task.Run(async () =>
      {
        // No cancellation token is passed, so generation cannot be stopped once the viewer has
        // started.
        var result = await GenerateThreePaneArtifactsAsync(job, CancellationToken.None);
        if (result != null)
        {
          return result;
        }

        Log.Warn($"Three-pane generation failed for job {job.JobId} - returning empty response");
        return new DocxThreePaneViewResponse
        {
          OriginalPdf = string.Empty,
          ModifiedPdf = string.Empty,
          RevisionPdf = string.Empty,
          OriginalToRevisionScrollMap = string.Empty,
          ModifiedToRevisionScrollMap = string.Empty
        };
      });
    }

    /// <summary>
    /// Builds a three-pane response from the artifacts cached in the job's result files.
    /// </summary>
    private static DocxThreePaneViewResponse CreateCachedThreePaneResponse(BackgroundComparisonJob job)
    {
      // The viewer PDF is not part of the cache check and may be absent, in which case
      // RevisionPdf becomes an empty string.
      return new DocxThreePaneViewResponse
      {
        OriginalPdf = job.ResultFiles[ArtifactIdentifiers.OriginalPdf],
        ModifiedPdf = job.ResultFiles[ArtifactIdentifiers.RevisedPdf],
        RevisionPdf = job.ViewerPdfPath ?? string.Empty,
        OriginalToRevisionScrollMap = job.ResultFiles[ArtifactIdentifiers.OriginalToRevisionScrollmap],
        ModifiedToRevisionScrollMap = job.ResultFiles[ArtifactIdentifiers.ModifiedToRevisionScrollmap]
      };
    }
  }
}
