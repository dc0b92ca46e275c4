using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Lornetec.CompareTool.BackgroundWorker.JobManagement.Enhancement;
using Lornetec.CompareTool.Core;

#nullable enable

namespace Lornetec.CompareTool.BackgroundWorker.JobManagement;


/// <summary>
/// Coordinates artifact generation between the comparison phase and the export phase.
/// 
/// Before an export or the viewer uses a comparison result, the first enhancement service
/// that can handle the result is asked to produce the required artifacts.
/// </summary>
public class ArtifactCoordinatorService
{
    private static readonly ILog logger = LogManager.GetLogger(typeof(ArtifactCoordinatorService));
    private readonly IEnumerable<IComparisonEnhancementService> _enhancementServices;

    /// <summary>
    /// The sequence is kept as given and enumerated again on each call, so a lazily built sequence
    /// is evaluated every time.
    /// </summary>
    public ArtifactCoordinatorService(IEnumerable<IComparisonEnhancementService> enhancementServices)
    {
        _enhancementServices = enhancementServices;
    }

    /// <summary>
    /// Gets the registered enhancement services.
    /// </summary>
    /// <returns>Enumerable of enhancement services.</returns>
    public IEnumerable<IComparisonEnhancementService> GetEnhancementServices()
    {
        return _enhancementServices;
    }

    /// <summary>
    /// Ensures that all required artifacts are available for the specified export using unified pipeline.
    /// This method hides format-specific harvesting decisions from the caller, keeping the architecture clean.
    /// </summary>
    /// <param name="job">The comparison job.</param>
    /// <param name="exportId">The export type that will be harvested.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Task that completes when artifacts are ready.</returns>
    public async Task EnsureArtifactsForExport(BackgroundComparisonJob job, ExportIdentifiers exportId, CancellationToken cancellationToken = default)
    {
        // Passing a null format makes this the same as a format-aware call with no hint. Mapping
        // and service selection follow the same path.
        await EnsureArtifactsForExportWithFormat(job, exportId, null, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Ensures that all required artifacts are available for the specified export using unified pipeline with optional format hint.
    /// This method hides format-specific harvesting decisions from the caller, keeping the architecture clean.
    /// </summary>
    /// <param name="job">The comparison job.</param>
    /// <param name="exportId">The export type that will be harvested.</param>
    /// <param name="requestedFormat">Optional format hint for JSON exports (e.g., "md").</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Task that completes when artifacts are ready.</returns>
    public async Task EnsureArtifactsForExportWithFormat(BackgroundComparisonJob job, ExportIdentifiers exportId, string? requestedFormat = null, CancellationToken cancellationToken = default)
    {
        // A job without a comparison result is logged and skipped rather than treated as an error.
        // Callers get a completed task and cannot tell it apart from a successful run.
        if (job.ComparisonResult == null)
        {
            logger.Warn($"No comparison result available for job {job.JobId} - cannot ensure artifacts");
            return;
        }

        // Map ExportIdentifiers to ArtifactIdentifiers for unified pipeline
        ArtifactIdentifiers targetArtifact = Lornetec.CompareTool.Core.ExportMapping.MapToArtifact(exportId, requestedFormat);

        // requestedFormat may be null here, and then the message shows an empty format.
        logger.Debug($"Coordinating artifact generation for export {exportId} (mapped to {targetArtifact}) on job {job.JobId} with format {requestedFormat}");

        try
        {
            // Registration order decides which service handles the result: only the first one
            // whose CanEnhance returns true runs, even if several match. Moving service
            // registrations changes which artifacts are produced.
            var enhancementService = _enhancementServices.FirstOrDefault(s => s.CanEnhance(job.ComparisonResult));
            
            // Having no matching service is not an error. The method returns without producing
            // anything, so export relies on what the comparison phase left behind.
            if (enhancementService == null)
            {
                logger.Debug($"No enhancement service found for {job.ComparisonResult.GetType().Name} - artifacts should already be available from comparison phase");
                return; // Artifacts were already generated during comparison phase
            }

            // The docx redline service also takes the requested format hint
            if (enhancementService is DocxRedlineEnhancementService docxRedlineService)
            {
                await docxRedlineService.EnhanceForExportWithFormat(job.ComparisonResult, targetArtifact, job, requestedFormat, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                await enhancementService.EnhanceForExport(job.ComparisonResult, targetArtifact, job, cancellationToken).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            // The exception is logged here and rethrown unchanged. Callers must still handle it,
            // and it will be logged again if they log it too. Cancellation surfaces through this
            // block as well and is logged as an error.
            logger.Error($"Error ensuring artifacts for export {exportId} on job {job.JobId}: {ex.Message}", ex);
            throw;
        }
    }

    /// <summary>
    /// Ensures that viewer artifacts are available for the comparison job.
    /// </summary>
    /// <param name="job">The comparison job.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Task that completes when artifacts are ready.</returns>
    public async Task EnsureViewerArtifacts(BackgroundComparisonJob job, CancellationToken cancellationToken = default)
    {
        if (job.ComparisonResult == null)
        {
            logger.Warn($"No comparison result available for job {job.JobId} - cannot ensure viewer artifacts");
            return;
        }

        logger.Debug($"Coordinating viewer artifact generation for job {job.JobId}");

        try
        {
            // This selects the service the same way as the export path, so for a given result the
            // viewer and the exports are served by the same service.
            var enhancementService = _enhancementServices.FirstOrDefault(s => s.CanEnhance(job.ComparisonResult));
            
            if (enhancementService == null)
            {
                logger.Debug($"No enhancement service found for {job.ComparisonResult.GetType().Name} - artifacts should already be available from comparison phase");
                return; // Artifacts were already generated during comparison phase
            }

            await enhancementService.EnhanceForViewer(job.ComparisonResult, job, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            logger.Error($"Error ensuring viewer artifacts for job {job.JobId}: {ex.Message}", ex);
            throw;
        }
    }
}
