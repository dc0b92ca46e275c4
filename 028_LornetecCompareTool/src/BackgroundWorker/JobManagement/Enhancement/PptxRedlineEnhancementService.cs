using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.Core;
using Lornetec.DesktopCommunicationUtils;
using log4net;

namespace Lornetec.CompareTool.BackgroundWorker.JobManagement.Enhancement
{
    /// <summary>
    /// Comparison enhancement service for PowerPoint redline comparison results.
    /// Records the redline file for export and provides a viewer PDF for result pages.
    /// </summary>
    public class PptxRedlineEnhancementService : IComparisonEnhancementService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(PptxRedlineEnhancementService));

        private readonly PptxViewerPdfTask.Factory pptxViewerPdfTaskFactory;

        public PptxRedlineEnhancementService(PptxViewerPdfTask.Factory pptxViewerPdfTaskFactory)
        {
            this.pptxViewerPdfTaskFactory = pptxViewerPdfTaskFactory;
        }

        /// <inheritdoc />
        public bool CanEnhance(IComparisonResult comparisonResult)
        {
            // Only this result type is accepted, which is what allows the unchecked casts in both
            // Enhance methods to succeed.
            return comparisonResult is PptxRedlineComparisonResult;
        }

        /// <inheritdoc />
        public async Task EnhanceForExport(IComparisonResult comparisonResult, ArtifactIdentifiers artifactId, BackgroundComparisonJob job, CancellationToken cancellationToken = default)
        {
            // Direct cast: calling this without CanEnhance returning true throws
            // InvalidCastException instead of skipping.
            var pptxRedlineResult = (PptxRedlineComparisonResult)comparisonResult;
            
            Log.Debug($"Enhancing PPTX redline result for export {artifactId} on job {job.JobId}");

            // Ensure the redline file is properly registered for export
            if (artifactId == ArtifactIdentifiers.RedlinePptx)
            {
                // Only the redline PPTX export gets work here; other artifact ids are logged and
                // left alone without throwing.
                await EnsureRedlinePptxArtifact(pptxRedlineResult, job, cancellationToken);
            }
            else
            {
                Log.Warn($"Unknown export type {artifactId} for PPTX redline comparison - no additional artifacts generated");
            }
        }

        /// <inheritdoc />
        public async Task EnhanceForViewer(IComparisonResult comparisonResult, BackgroundComparisonJob job, CancellationToken cancellationToken = default)
        {
            var pptxRedlineResult = (PptxRedlineComparisonResult)comparisonResult;
            
            Log.Debug($"Enhancing PPTX redline result for viewer on job {job.JobId}");

            // Generate viewer PDF on-demand when needed
            await EnsurePptxViewerPdfArtifact(pptxRedlineResult, job, cancellationToken);
        }

        /// <summary>
        /// Ensures that the PPTX redline artifact is properly registered in the job's ResultFiles
        /// for export purposes. The file must already exist; this only records it in job.ResultFiles.
        /// </summary>
        private static async Task EnsureRedlinePptxArtifact(
            PptxRedlineComparisonResult result,
            BackgroundComparisonJob job,
            CancellationToken cancellationToken)
        {
            // Check if the redline is already properly recorded
            if (job.ResultFiles.TryGetValue(ArtifactIdentifiers.RedlinePptx, out var existingPath) && 
                !string.IsNullOrEmpty(existingPath) && 
                File.Exists(existingPath))
            {
                Log.Debug($"PPTX redline already recorded for job {job.JobId}: {existingPath}");
                return;
            }

            // The path comes from the comparison response; a null path becomes null here and takes
            // the failure branch below.
            var redlinePath = result.PowerPointRedlineResponse.PowerPointRedlineFilePath?.ToString();
            
            if (!string.IsNullOrEmpty(redlinePath) && File.Exists(redlinePath))
            {
                // Overwrites any stale entry whose file is gone, so the map always points at a
                // file that existed when checked.
                job.ResultFiles[ArtifactIdentifiers.RedlinePptx] = redlinePath;
                Log.Info($"Recorded PPTX redline path for job {job.JobId}: {redlinePath}");
            }
            else
            {
                Log.Warn($"PPTX redline file not found for job {job.JobId} - comparison may not have completed properly");
                // Throws instead of returning so the export caller never gets a job without a
                // RedlinePptx entry.
                throw new InvalidOperationException($"PPTX redline file not available for job {job.JobId}");
            }

            // No real asynchronous work happens here; this keeps the method awaitable for its
            // callers.
            await Task.CompletedTask;
        }

        /// <summary>
        /// Ensures that the PPTX viewer PDF artifact is generated on-demand and recorded
        /// properly for viewer use. This is the core enhancement logic for viewer requests.
        /// </summary>
        public async Task<PptxViewerPdfResponse> EnsurePptxViewerPdfArtifact(
            PptxRedlineComparisonResult result,
            BackgroundComparisonJob job,
            CancellationToken cancellationToken)
        {
            // Check if viewer PDF already exists
            if (result.ViewerPdfResponse != null)
            {
                // A response whose file was deleted is ignored and the lookup falls through to the
                // job map, then to regeneration.
                var existingPdfPath = result.ViewerPdfResponse.PdfFilePath?.ToString();
                if (!string.IsNullOrEmpty(existingPdfPath) && File.Exists(existingPdfPath))
                {
                    // Ensure it's registered in job result files for easy access
                    job.ResultFiles[ArtifactIdentifiers.RedlinePdf] = existingPdfPath; // Job results use RedlinePdf for viewer PDF
                    Log.Debug($"PPTX viewer PDF already exists for job {job.JobId}: {existingPdfPath}");
                    return result.ViewerPdfResponse;
                }
            }

            // Check if already recorded in job result files
            if (job.ResultFiles.TryGetValue(ArtifactIdentifiers.RedlinePdf, out var existingJobResultPath) &&
                !string.IsNullOrEmpty(existingJobResultPath) &&
                File.Exists(existingJobResultPath))
            {
                // The job map can hold a PDF from an earlier run even when the result carries no
                // response, so one is built around the recorded path.
                Log.Debug($"PPTX viewer PDF already recorded for job {job.JobId}: {existingJobResultPath}");
                // Create a response object to return
                var response = new PptxViewerPdfResponse(
                    "bg-job-cached-viewer-pdf",
                    (ContextId)result.Ctx.Id)
                {
                    PdfFilePath = (Utilities.NetStandard.Files.FilePath)existingJobResultPath,
                    RequestedPageCount = 3
                };
                // This response is built only for the caller; it is not stored back on
                // result.ViewerPdfResponse, so a later call takes this branch again.
                return response;
            }

            // Generate viewer PDF on-demand
            Log.Info($"Generating PPTX viewer PDF on demand for job {job.JobId}");

            try
            {
                // Despite the variable name this is the PPTX redline path, the same one the export
                // branch records.
                var redlineDocxPath = result.PowerPointRedlineResponse.PowerPointRedlineFilePath?.ToString();
                
                if (string.IsNullOrEmpty(redlineDocxPath))
                {
                    // Thrown inside the try, so it is logged by the catch below before reaching
                    // the caller.
                    throw new InvalidOperationException("PPTX redline file path not available for viewer PDF generation");
                }

                // Use the PptxViewerPdfTask to generate the PDF
                var viewerPdfTask = pptxViewerPdfTaskFactory(result.Ctx, cancellationToken);
                
                var viewerPdfOptions = new PptxViewerPdfOptions
                {
                    GeneratePreview = true, // Include preview pages for viewer
                    ShowComments = false
                };

                // ConfigureAwait(false) lets the rest run on any thread; the code after it needs
                // no captured context.
                var viewerPdfResponse = await viewerPdfTask.Run(redlineDocxPath, viewerPdfOptions).ConfigureAwait(false);
                
                // Update job result files
                var viewerPdfPath = viewerPdfResponse.PdfFilePath.ToString();
                // Recorded under RedlinePdf, so the next call finds it in the job map and skips
                // regeneration while the file exists.
                job.ResultFiles[ArtifactIdentifiers.RedlinePdf] = viewerPdfPath; // Job results use RedlinePdf for viewer PDF
                
                Log.Info($"Successfully generated PPTX viewer PDF for job {job.JobId}: {viewerPdfPath}");
                
                return viewerPdfResponse;
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to generate PPTX viewer PDF for job {job.JobId}: {ex.Message}", ex);
                // Rethrow keeps the original stack trace; the log only adds the job id.
                throw;
            }
        }
    }
}
