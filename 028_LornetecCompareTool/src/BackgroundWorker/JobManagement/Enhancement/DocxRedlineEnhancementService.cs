namespace Lornetec.CompareTool.BackgroundWorker.JobManagement.Enhancement;

using System;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.Core;
using Lornetec.CompareTool.Exporters.Composition;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using JobManagement;

/// <summary>
/// Redline-specific implementation of comparison enhancement service.
/// </summary>
public class DocxRedlineEnhancementService : IComparisonEnhancementService
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DocxRedlineEnhancementService"/> class.
    /// </summary>
    /// <param name="docxViewerPdfTaskFactory">Factory for viewer PDF generation</param>
    /// <param name="docxRedlineFromBaseTaskFactory">Factory for DOCX generation</param>
    /// <param name="docxRedlinePdfTaskFactory">Factory for PDF generation</param>
    /// <param name="docxRedlinePdfFilterPagesTaskFactory">Factory for filtered PDF generation</param>
    /// <param name="summaryPageGenerator">Factory for summary page generation</param>
    /// <param name="additionalPagesComposer">Factory for additional page composition</param>
    public DocxRedlineEnhancementService(
        DocxViewerPdfTask.Factory docxViewerPdfTaskFactory,
        DocxRedlineFromBaseTask.Factory docxRedlineFromBaseTaskFactory,
        DocxRedlinePdfTask.Factory docxRedlinePdfTaskFactory,
        DocxRedlinePdfFilterPagesTask.Factory docxRedlinePdfFilterPagesTaskFactory,
        SummaryPageGenerator summaryPageGenerator,
        ExportAdditionalPagesComposer additionalPagesComposer)
    {
        // Store the task factories. Each one builds a new task per call, bound to the context and
        // token it is given, so nothing is shared between jobs.
        this.docxViewerPdfTaskFactory = docxViewerPdfTaskFactory;
        this.docxRedlineFromBaseTaskFactory = docxRedlineFromBaseTaskFactory;
        this.docxRedlinePdfTaskFactory = docxRedlinePdfTaskFactory;
        this.docxRedlinePdfFilterPagesTaskFactory = docxRedlinePdfFilterPagesTaskFactory;
        this.summaryPageGenerator = summaryPageGenerator;
        this.additionalPagesComposer = additionalPagesComposer;
    }

    /// <summary>
    /// Checks if this service can handle the given comparison result type.
    /// </summary>
    public bool CanEnhance(IComparisonResult comparisonResult)
    {
        // Callers should check this before the Enhance methods, which cast straight to
        // DocxRedlineComparisonResult and throw InvalidCastException for any other result type.
        return comparisonResult is DocxRedlineComparisonResult;
    }

    /// <summary>
    /// Enhances a comparison result for export scenarios.
    /// </summary>
    public async Task EnhanceForExport(
        IComparisonResult comparisonResult,
        ArtifactIdentifiers artifactId,
        BackgroundComparisonJob job,
        CancellationToken cancellationToken = default)
    {
        // A null format means no format-specific adjustment. The artifact id alone chooses what
        // gets generated.
        await this.EnhanceForExportWithFormat(
            comparisonResult,
            artifactId,
            job,
            null, // No specific format for default enhancement
            cancellationToken);
    }

    /// <summary>
    /// Enhances a comparison result for export scenarios with format-aware adjustments.
    /// </summary>
    /// <param name="comparisonResult">The comparison result to enhance</param>
    /// <param name="artifactId">The export artifact type</param>
    /// <param name="job">The background job</param>
    /// <param name="requestedFormat">The specific export format requested</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>A task representing the enhancement operation</returns>
    public async Task EnhanceForExportWithFormat(
        IComparisonResult comparisonResult,
        ArtifactIdentifiers artifactId,
        BackgroundComparisonJob job,
        string requestedFormat = null,
        CancellationToken cancellationToken = default)
    {
        // This cast throws for results that CanEnhance would reject.
        var result = (DocxRedlineComparisonResult)comparisonResult;
        Log.Info($"Ensuring redline artifacts for export {artifactId} on job {job.JobId}");
        
        // First ensure the standard redline artifacts exist
        switch (artifactId)
        {
            // Each case adds at most the files for its own artifact to job.ResultFiles.
            // ChangedPages also fills RedlinePdf as a side effect.
            case ArtifactIdentifiers.RedlinePdf:
                await this.EnsureRedlinePdfArtifact(result, job, cancellationToken);
                break;
                
            case ArtifactIdentifiers.RedlineDocx:
                await this.EnsureRedlineDocxArtifact(result, job, cancellationToken);
                break;
                
            // TrackChanges, Original, Revised and the processed DOCX ids return without touching
            // ResultFiles, so their paths must already be set elsewhere.
            case ArtifactIdentifiers.TrackChanges:
                // TrackChanges uses BaseRevisionFile (preprocessed DOCX) - no additional generation needed
                Log.Info($"TrackChanges export for job {job.JobId} uses base revision DOCX - no additional generation needed");
                break;
                
            case ArtifactIdentifiers.ChangedPages:
                // ChangedPages uses filtered PDF - ensure it exists
                await this.EnsureChangedPagesArtifact(result, job, cancellationToken);
                break;
                
            case ArtifactIdentifiers.Original:
            case ArtifactIdentifiers.Revised:
                // These are input files - no additional generation needed
                Log.Info($"{artifactId} export for job {job.JobId} uses input files - no additional generation needed");
                break;

            case ArtifactIdentifiers.OriginalPdf:
            case ArtifactIdentifiers.RevisedPdf:
                // Input PDFs are converted from the input DOCX when missing
                await this.EnsureInputPdfArtifact(result, job, artifactId, cancellationToken);
                break;
                
            // Handle new artifact identifiers that are generated on-demand via viewer
            case ArtifactIdentifiers.OriginalProcessedDocx:
            case ArtifactIdentifiers.RevisedProcessedDocx:
                Log.Info($"Three-pane artifacts ({artifactId}) are generated on-demand when viewer opens - skipping in enhancement service for job {job.JobId}");
                break;
                
            default:
                // An unknown id is logged and ignored rather than thrown, so export continues with
                // whatever files the job already has.
                Log.Warn($"Unknown export type {artifactId} for redline comparison - no additional artifacts generated");
                break;
        }
    }

    /// <summary>
    /// Enhances a comparison result for viewer scenarios.
    /// </summary>
    public async Task EnhanceForViewer(
        IComparisonResult comparisonResult,
        BackgroundComparisonJob job,
        CancellationToken cancellationToken = default)
    {
        var result = (DocxRedlineComparisonResult)comparisonResult;
        Log.Info($"Ensuring redline viewer artifacts for job {job.JobId}");
        
        // Ensure the viewer-specific PDF artifact exists (without additional content)
        await this.EnsureViewerPdfArtifact(result, job, cancellationToken);
    }

    /// <summary>
    /// Ensures the redline PDF artifact exists, generating it if necessary.
    /// </summary>
    private async Task EnsureRedlinePdfArtifact(
        DocxRedlineComparisonResult result,
        BackgroundComparisonJob job,
        CancellationToken cancellationToken)
    {
        // Check if redline PDF already exists in job results
        job.ResultFiles.TryGetValue(ArtifactIdentifiers.RedlinePdf, out var existingPdfPath);
        // A missing key, an empty path and a recorded path whose file was deleted all lead to
        // regeneration. A stale entry is overwritten below.
        if (!string.IsNullOrEmpty(existingPdfPath) && System.IO.File.Exists(existingPdfPath))
        {
            Log.Debug($"Redline PDF already exists for job {job.JobId}: {existingPdfPath}");
            return;
        }

        Log.Info($"Generating redline PDF on demand for job {job.JobId}");

        try
        {
            // Create the redline PDF generation task
            Log.Debug($"Creating DocxRedlinePdfTask for job {job.JobId}");
            // The with expressions copy the context and its settings, so the job's profile applies
            // only to this task and result.Ctx stays unchanged. Without a job profile the result's
            // own context is used as is.
            var contextWithProfile = job.RedlineProfile != null 
                ? result.Ctx with { Settings = result.Ctx.Settings with { RedlineProfile = job.RedlineProfile } }
                : result.Ctx;
            var exportPdfTask = this.docxRedlinePdfTaskFactory(contextWithProfile, cancellationToken);

            // Get the redline document path - this will be provided by the DocxRedlineComparisonResult
            // The redline document should have been generated by DocxComparisonRequestHandler
            // Wait for the task to complete if we already have a task reference
            DocxRedlineResponse redlineResponse = null;
            // The redline DOCX task is awaited when present, so a task that is still running is
            // waited for. A faulted or cancelled task throws, and a null task leaves the response
            // null and leads to the exception below.
            if (result.RedlineDocxGenerationTask != null)
            {
                // The await waits for the task to finish and unwraps the response.
                redlineResponse = await result.RedlineDocxGenerationTask.ConfigureAwait(false);
            }
            
            var redlineDocPath = redlineResponse?.RedlineFilePath?.ToString();
            if (string.IsNullOrEmpty(redlineDocPath))
            {
                // There is no fallback that builds the DOCX here. The PDF can only be made from a
                // redline DOCX that the comparison has already produced.
                throw new InvalidOperationException("Redline document path not available for PDF generation. The redline DOCX must be generated before the redline PDF.");
            }

            Log.Debug($"Using redline DOCX for export PDF: {redlineDocPath}");
            
            DocxRedlinePdfResponse pdfResponse;
            
            // Check if we need change list filtering based on RedlineMarkupScheme
            var effectiveProfile = job.RedlineProfile ?? result.Ctx.RedlineProfile;
            // Any revised-line mark other than None needs the change list, so this branch waits
            // for the change list task to finish before rendering.
            if (effectiveProfile.RedlineMarkupScheme.RevisedLine.Mark != Lornetec.Docx.Common.Settings.WordMarkupRevisedLineMark.None)
            {
                // Get change list from DocxRedlineChangeListGenerationTask
                var changeListResult = await result.ChangeListGenerationTask.ConfigureAwait(false);
                
                // Generate PDF with change list filtering
                pdfResponse = await exportPdfTask.Run((FilePath)redlineDocPath, changeListResult.ChangeListPath).ConfigureAwait(false);
            }
            else
            {
                // Generate PDF without change list filtering
                pdfResponse = await exportPdfTask.Run((FilePath)redlineDocPath, changeListPath: null).ConfigureAwait(false);
            }

            // AssertNotNull turns a response without a path into a failure, so a null path is
            // never recorded in ResultFiles.
            var pdfPath = pdfResponse.RedlinePdfFilePath.AssertNotNull().ToString();
            
            // Add the generated PDF to job results
            job.ResultFiles[ArtifactIdentifiers.RedlinePdf] = pdfPath;
            
            Log.Info($"Successfully generated redline PDF for job {job.JobId}: {pdfPath}");
        }
        catch (Exception ex)
        {
            // The exception is logged here and rethrown unchanged. The plain throw keeps the
            // original stack trace for the caller.
            Log.Error($"Failed to generate redline PDF for job {job.JobId}: {ex.Message}", ex);
            throw;
        }
    }

    /// <summary>
    /// Ensures the redline DOCX artifact exists, generating it if necessary.
    /// </summary>
    private async Task EnsureRedlineDocxArtifact(
        DocxRedlineComparisonResult result,
        BackgroundComparisonJob job,
        CancellationToken cancellationToken)
    {
        // Check if redline DOCX already exists in job results
        job.ResultFiles.TryGetValue(ArtifactIdentifiers.RedlineDocx, out var existingDocxPath);
        // The same reuse rule as for the PDF applies: both a path and an existing file are
        // required.
        if (!string.IsNullOrEmpty(existingDocxPath) && System.IO.File.Exists(existingDocxPath))
        {
            Log.Debug($"Redline DOCX already exists for job {job.JobId}: {existingDocxPath}");
            return;
        }

        Log.Info($"Generating redline DOCX on demand for job {job.JobId}");

        try
        {
            // Create the redline DOCX generation task
            Log.Debug($"Creating DocxRedlineFromBaseTask for job {job.JobId}");
            // Unlike the PDF paths, this task gets result.Ctx directly, so the job's
            // RedlineProfile is not applied to it.
            var redlineDocxTask = this.docxRedlineFromBaseTaskFactory(result.Ctx, cancellationToken);

            // Wait for the redline base generation task to complete
            // The result should contain the redline base path needed for final DOCX generation
            DocxRedlineResponse redlineResponse = null;
            // The redline generation task is awaited when present, so a task that is still running
            // is waited for. A null task gives a null response and the exception below.
            if (result.RedlineDocxGenerationTask != null)
            {
                redlineResponse = await result.RedlineDocxGenerationTask.ConfigureAwait(false);
            }
            
            // Get the redline base path from the completed redline generation
            var redlineBasePath = redlineResponse?.RedlineBaseFilePath?.ToString();
            if (string.IsNullOrEmpty(redlineBasePath))
            {
                throw new InvalidOperationException("Redline base path not available for DOCX generation. The redline base must be generated first.");
            }

            Log.Debug($"Using redline base for final DOCX generation: {redlineBasePath}");
            
            // Generate the final redline DOCX from the redline base
            var docxResponse = await redlineDocxTask.Run((FilePath)redlineBasePath).ConfigureAwait(false);
            
            var docxPath = docxResponse.RedlineFilePath.AssertNotNull().ToString();
            
            // Add the generated DOCX to job results
            job.ResultFiles[ArtifactIdentifiers.RedlineDocx] = docxPath;
            
            Log.Info($"Successfully generated redline DOCX for job {job.JobId}: {docxPath}");
        }
        catch (Exception ex)
        {
            Log.Error($"Failed to generate redline DOCX for job {job.JobId}: {ex.Message}", ex);
            throw;
        }
    }

    /// <summary>
    /// Ensures the changed pages PDF artifact exists, generating it if necessary.
    /// </summary>
    private async Task EnsureChangedPagesArtifact(
        DocxRedlineComparisonResult result,
        BackgroundComparisonJob job,
        CancellationToken cancellationToken)
    {
        // Check if changed pages PDF already exists in job results
        job.ResultFiles.TryGetValue(ArtifactIdentifiers.ChangedPages, out var existingChangedPagesPath);
        // A ChangedPages entry may be the same file as RedlinePdf (see the empty-list case below).
        // The check treats it like any other path.
        if (!string.IsNullOrEmpty(existingChangedPagesPath) && System.IO.File.Exists(existingChangedPagesPath))
        {
            Log.Debug($"Changed pages PDF already exists for job {job.JobId}: {existingChangedPagesPath}");
            return;
        }

        Log.Info($"Generating changed pages PDF on demand for job {job.JobId}");

        try
        {
            // First ensure we have a base redline PDF to filter from
            await this.EnsureRedlinePdfArtifact(result, job, cancellationToken);

            // Get the redline PDF path
            job.ResultFiles.TryGetValue(ArtifactIdentifiers.RedlinePdf, out var redlinePdfPath);
            // EnsureRedlinePdfArtifact either records a path or throws. This check still rejects a
            // recorded path whose file is gone before the filter step.
            if (string.IsNullOrEmpty(redlinePdfPath) || !System.IO.File.Exists(redlinePdfPath))
            {
                throw new InvalidOperationException("Redline PDF not available for changed pages filtering");
            }

            // Get changed pages list from job
            var changedPagesList = job.ChangedPagesList;
            // A null or empty list keeps every page. ChangedPages then points at the very same
            // file as RedlinePdf and no filter task runs.
            if (changedPagesList == null || changedPagesList.Count == 0)
            {
                Log.Info($"No changed pages found for job {job.JobId} - using full redline PDF as changed pages PDF (all pages shown)");
                
                // When no pages are filtered, use the full redline PDF for ChangedPages artifact
                job.ResultFiles[ArtifactIdentifiers.ChangedPages] = redlinePdfPath;
                
                Log.Info($"Successfully provided full redline PDF as changed pages PDF for job {job.JobId}: {redlinePdfPath}");
                return;
            }

            // Create the PDF filtering task for changed pages only
            Log.Info($"Filtering redline PDF to {changedPagesList.Count} changed pages: [{string.Join(", ", changedPagesList)}]");
            // The filter runs with the result context, not the job-profile context used to render
            // the PDF.
            var pdfFilterTask = this.docxRedlinePdfFilterPagesTaskFactory(result.Ctx, cancellationToken);

            // Generate the filtered PDF with only changed pages
            var filteredResponse = await pdfFilterTask.Run((FilePath)redlinePdfPath, changedPagesList).ConfigureAwait(false);
            
            var changedPagesPdfPath = filteredResponse.OutputPath.AssertNotNull().ToString();
            
            // Add the generated changed pages PDF to job results
            job.ResultFiles[ArtifactIdentifiers.ChangedPages] = changedPagesPdfPath;
            
            Log.Info($"Successfully generated filtered changed pages PDF for job {job.JobId}: {changedPagesPdfPath}");
        }
        catch (Exception ex)
        {
            Log.Error($"Failed to generate changed pages PDF for job {job.JobId}: {ex.Message}", ex);
            throw;
        }
    }

    /// <summary>
    /// Ensures original or revised PDF artifact exists, converting from the input DOCX if necessary.
    /// </summary>
    private async Task EnsureInputPdfArtifact(
        DocxRedlineComparisonResult result,
        BackgroundComparisonJob job,
        ArtifactIdentifiers artifactId,
        CancellationToken cancellationToken)
    {
        // Any id other than OriginalPdf maps to RevisedPdf. The switch only sends OriginalPdf or
        // RevisedPdf here.
        ArtifactIdentifiers pdfArtifactId = artifactId == ArtifactIdentifiers.OriginalPdf 
            ? ArtifactIdentifiers.OriginalPdf 
            : ArtifactIdentifiers.RevisedPdf;
            
        // Check if PDF artifact already exists in job results
        job.ResultFiles.TryGetValue(pdfArtifactId, out var existingPdfPath);
        if (!string.IsNullOrEmpty(existingPdfPath) && System.IO.File.Exists(existingPdfPath))
        {
            Log.Debug($"{artifactId} PDF already exists for job {job.JobId}: {existingPdfPath}");
            return;
        }

        Log.Info($"Converting {artifactId} DOCX to PDF on demand for job {job.JobId}");

        try
        {
            // Get the source DOCX file from job result files
            var sourceArtifactId = artifactId == ArtifactIdentifiers.OriginalPdf 
                ? ArtifactIdentifiers.Original 
                : ArtifactIdentifiers.Revised;
                
            // The source is whatever path the job recorded under Original or Revised. A missing or
            // empty entry fails before any file work is done.
            if (!job.ResultFiles.TryGetValue(sourceArtifactId, out var sourceDocPath) || string.IsNullOrEmpty(sourceDocPath))
            {
                throw new InvalidOperationException($"{artifactId} DOCX file not available for PDF conversion");
            }

            if (!System.IO.File.Exists(sourceDocPath))
            {
                throw new InvalidOperationException($"{artifactId} DOCX file does not exist: {sourceDocPath}");
            }

            // Check if source is already a PDF (handle the case where input file is PDF)
            if (string.Equals(System.IO.Path.GetExtension(sourceDocPath), ".pdf", StringComparison.OrdinalIgnoreCase))
            {
                // Source is already a PDF - copy it to output directory and use it directly
                string copiedPdfPath = System.IO.Path.Combine(
                    System.IO.Path.GetTempPath(), 
                    "Lornetec", 
                    $"{artifactId.ToString().ToLowerInvariant()}-{job.JobId}-{DateTime.UtcNow:yyyyMMddHHmmss}.pdf");
                
                // CreateDirectory does nothing when the folder already exists, so this is safe to
                // repeat on every call.
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(copiedPdfPath));
                System.IO.File.Copy(sourceDocPath, copiedPdfPath, overwrite: true);
                
                job.ResultFiles[pdfArtifactId] = copiedPdfPath;
                Log.Info($"{artifactId} source is already PDF, copied to job output for job {job.JobId}");
                Log.Debug($"{artifactId} PDF copy path for job {job.JobId}: {copiedPdfPath}");
                return;
            }

            // Create temporary output path for PDF conversion
            string tempPdfPath = System.IO.Path.Combine(
                System.IO.Path.GetTempPath(), 
                "Lornetec", 
                $"{artifactId.ToString().ToLowerInvariant()}-{job.JobId}-{DateTime.UtcNow:yyyyMMddHHmmss}.pdf");
            
            // Ensure output directory exists
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(tempPdfPath));

            // Create the input PDF generation task
            // Use job-specific RedlineProfile if available to ensure PDF output directory matches other artifacts
            var contextWithJobProfile = job.RedlineProfile != null 
                ? result.Ctx with { Settings = result.Ctx.Settings with { RedlineProfile = job.RedlineProfile } }
                : result.Ctx;
            // The redline PDF task is reused to render a single input document, and passing no
            // change list leaves the document unfiltered.
            var inputPdfTask = this.docxRedlinePdfTaskFactory(contextWithJobProfile, cancellationToken);
            
            // Generate the PDF from the source DOCX (no change list filtering for a single input)
            var pdfResponse = await inputPdfTask.Run((FilePath)sourceDocPath, changeListPath: null).ConfigureAwait(false);
            
            // The task's own output must exist on disk before it is copied. A null response or
            // path, or a missing file, is reported as a failed conversion.
            if (pdfResponse?.RedlinePdfFilePath != null && System.IO.File.Exists(pdfResponse.RedlinePdfFilePath.ToString()))
            {
                // Copy the generated PDF to our job results
                System.IO.File.Copy(pdfResponse.RedlinePdfFilePath.ToString(), tempPdfPath, overwrite: true);
                // ResultFiles records the copy in the temp folder, not the task's output path.
                job.ResultFiles[pdfArtifactId] = tempPdfPath;
                Log.Info($"Successfully converted {artifactId} DOCX to PDF for job {job.JobId}: {tempPdfPath}");
            }
            else
            {
                throw new InvalidOperationException($"PDF conversion failed for {artifactId} - no output file generated");
            }
        }
        catch (Exception ex)
        {
            Log.Error($"Failed to convert {artifactId} DOCX to PDF for job {job.JobId}: {ex.Message}", ex);
            throw;
        }
    }

    /// <summary>
    /// Ensures the viewer-specific PDF artifact exists, generating it if necessary.
    /// </summary>
    private async Task EnsureViewerPdfArtifact(
        DocxRedlineComparisonResult result,
        BackgroundComparisonJob job,
        CancellationToken cancellationToken)
    {
        // Check if viewer PDF already exists for the job
        var existingViewerPdfPath = job.ViewerPdfPath;
        // The viewer PDF is kept in job.ViewerPdfPath, apart from job.ResultFiles, so the export
        // lookups never take it for the redline PDF. Without one, an export redline PDF recorded
        // under RedlinePdf satisfies this check, stops generation and becomes the viewer PDF.
        if (string.IsNullOrEmpty(existingViewerPdfPath) || !System.IO.File.Exists(existingViewerPdfPath))
        {
            job.ResultFiles.TryGetValue(ArtifactIdentifiers.RedlinePdf, out existingViewerPdfPath);
        }

        if (!string.IsNullOrEmpty(existingViewerPdfPath) && System.IO.File.Exists(existingViewerPdfPath))
        {
            job.ViewerPdfPath = existingViewerPdfPath;
            Log.Debug($"Viewer PDF already exists for job {job.JobId}: {existingViewerPdfPath}");
            return;
        }

        Log.Info($"Generating viewer PDF on demand for job {job.JobId}");

        try
        {
            // Create the redline viewer PDF generation task
            Log.Debug($"Creating DocxViewerPdfTask for job {job.JobId}");
            
            // The job profile is applied the same way as for the export PDF, copying the context
            // rather than changing it.
            var contextWithProfile = job.RedlineProfile != null 
                ? result.Ctx with { Settings = result.Ctx.Settings with { RedlineProfile = job.RedlineProfile } }
                : result.Ctx;
            var viewerPdfTask = this.docxViewerPdfTaskFactory(contextWithProfile, cancellationToken);

            // Get the redline document path from the result
            // Wait for the redline document to be generated if we have a task reference
            DocxRedlineResponse redlineResponse = null;
            // As with the export paths, only an already completed redline DOCX task is used.
            // Otherwise the viewer PDF fails with the exception below.
            if (result.RedlineDocxGenerationTask?.Status == System.Threading.Tasks.TaskStatus.RanToCompletion)
            {
                redlineResponse = await result.RedlineDocxGenerationTask.ConfigureAwait(false);
            }
            
            var redlineDocPath = redlineResponse?.RedlineFilePath?.ToString();
            if (string.IsNullOrEmpty(redlineDocPath))
            {
                throw new InvalidOperationException("Redline document path not available for viewer PDF generation. The redline DOCX must be generated before the viewer PDF.");
            }

            Log.Debug($"Using redline DOCX for viewer PDF: {redlineDocPath}");
            
            // The viewer variant is rendered without preview and without comments.
            var options = new DocxViewerPdfOptions
            {
                GeneratePreview = false,
                ShowComments = false
            };
            
            var viewerResponse = await viewerPdfTask.Run((FilePath)redlineDocPath, options).ConfigureAwait(false);

            var viewerPdfPath = viewerResponse.ViewerPdfFilePath.AssertNotNull().ToString();
            
            // Record the generated viewer PDF for the job
            job.ViewerPdfPath = viewerPdfPath;
            
            Log.Info($"Successfully generated viewer PDF for job {job.JobId}: {viewerPdfPath}");
        }
        catch (Exception ex)
        {
            Log.Error($"Failed to generate viewer PDF for job {job.JobId}: {ex.Message}", ex);
            
            // Add enhanced logging for IoC DI troubleshooting
            if (ex.Message.Contains("has not been registered"))
            {
                Log.Error($"IoC registration issue detected. Ensure DocxViewerPdfTask and its dependencies are properly registered in the main IoC container.");
            }
            
            throw;
        }
    }

    /// <summary>
    /// One static logger is shared by all instances and named after this type.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(typeof(DocxRedlineEnhancementService));

    private readonly DocxViewerPdfTask.Factory docxViewerPdfTaskFactory;
    private readonly DocxRedlineFromBaseTask.Factory docxRedlineFromBaseTaskFactory;
    private readonly DocxRedlinePdfTask.Factory docxRedlinePdfTaskFactory;
    private readonly DocxRedlinePdfFilterPagesTask.Factory docxRedlinePdfFilterPagesTaskFactory;
    private readonly SummaryPageGenerator summaryPageGenerator;
    private readonly ExportAdditionalPagesComposer additionalPagesComposer;
}
