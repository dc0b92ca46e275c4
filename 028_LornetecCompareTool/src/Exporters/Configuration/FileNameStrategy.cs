/*
 * Produces export file names, without extension, for comparison outputs. The viewer and background
 * entry points first ask the comparison context to resolve the name for the export type. If the
 * type is not covered, the context is missing or resolution throws, they fall back to a name built
 * from the two input display names. The fallback sanitizes both names, joins them as "left vs
 * right" (or keeps one name when they match) and appends a localized label for the export type.
 * Separate public helpers build a default name from a base string, trim a full file name to a
 * length limit and sanitize a name.
 */
using System;
using System.IO;
using Lornetec.CompareTool.BackgroundWorker.JobManagement;
using Lornetec.CompareTool.ComparisonProgress;
using ElraVan.WebHost;
using Lornetec.Dms;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Culture;

namespace Lornetec.CompareTool.Exporters.Configuration;

/// <summary>
/// Unified filename generation strategy that handles viewer and background contexts.
/// </summary>
public static class FileNameStrategy
{
    /// <summary>
    /// Generates a filename for an export operation in viewer context.
    /// </summary>
    public static string GenerateForViewer(PreprocessedComparisonContext context, ExportType exportType, ENextStepOutputExtension extension, IOutputExporter? exporter = null)
    {
        // Any exception from the context's resolvers is swallowed here, so a failed resolution
        // still yields a fallback name.
        try
        {
            // Original and Revised reuse the input display name, or "document" when it is missing.
            // Types without a resolver here, such as AiReadyRedline, SideBySideSingleDocument or
            // the highlight variants, take the fallback path.
            FileName fileName = exportType switch
            {
                ExportType.Redline => context.ResolveRedlineOutputFileName(),
                ExportType.TrackChanges => context.ResolveTrackChangesOutputFileName(),
                ExportType.SideBySide => context.ResolveSbsOutputFileName(),
                ExportType.ChangedPages => context.ResolveChangedPagesOutputFileName(),
                ExportType.ChangesReport => context.ResolveChangesReportFileName(),
                ExportType.DeparturesTable => context.ResolveDeparturesTableFileName(),
                ExportType.Original => EnsureValidFileName(context.LeftInput?.DisplayFileName),
                ExportType.Revised => EnsureValidFileName(context.RightInput?.DisplayFileName),
                _ => GenerateFallbackFilenameViewer(context, exportType)
            };
            
            // Only the name part is returned, so the extension is dropped even for Original and
            // Revised, which reuse the input's own FileName.
            return fileName.WithoutExt;
        }
        catch
        {
            // If name resolution fails (e.g., with a minimal context), use simple fallback
            return GenerateFallbackFilenameViewer(context, exportType).WithoutExt;
        }
    }

    /// <summary>
    /// Generates a filename for an export operation in background context.
    /// </summary>
    public static string GenerateForBackground(BackgroundComparisonJob job, ExportType exportType, ENextStepOutputExtension extension, IOutputExporter? exporter = null)
    {
        // A job without a comparison context skips resolution and goes straight to the fallback,
        // which then uses "document1" and "document2" as the two names.
        if (job.ComparisonContext != null)
        {
            try
            {
                // Use the appropriate filename generation method based on export type
                FileName fileName = exportType switch
                {
                    ExportType.Redline => job.ComparisonContext.ResolveRedlineOutputFileName(),
                    ExportType.TrackChanges => job.ComparisonContext.ResolveTrackChangesOutputFileName(),
                    ExportType.SideBySide => job.ComparisonContext.ResolveSbsOutputFileName(),
                    ExportType.ChangedPages => job.ComparisonContext.ResolveChangedPagesOutputFileName(),
                    ExportType.ChangesReport => job.ComparisonContext.ResolveChangesReportFileName(),
                    ExportType.DeparturesTable => job.ComparisonContext.ResolveDeparturesTableFileName(),
                    ExportType.Original => EnsureValidFileName(job.ComparisonContext.LeftInput?.DisplayFileName),
                    ExportType.Revised => EnsureValidFileName(job.ComparisonContext.RightInput?.DisplayFileName),
                    _ => GenerateFallbackFilenameBackground(job, exportType)
                };
                
                return fileName.WithoutExt;
            }
            catch
            {
                // Fall through to fallback if context is incomplete
            }
        }
        
        // Reached both when the context is null and when any resolver threw.
        return GenerateFallbackFilenameBackground(job, exportType).WithoutExt;
    }

    /// <summary>
    /// Generates a default filename for export operations when no existing context is available.
    /// </summary>
    public static string GenerateDefaultFilename(ENextStepOutputExtension extension, ExportType exportType, string? baseFilename = null)
    {
        // Only a null base is replaced. Example: SideBySide with no base gives "comparison - "
        // followed by the localized side-by-side label, while Redline and unlisted types return
        // the base unchanged.
        string filename = baseFilename ?? "comparison";
        
        return exportType switch
        {
            ExportType.Redline => filename,
            ExportType.ChangedPages => ApplyExportTypeSuffix(filename, Export.OutputLabel_ChangedPagesOnly),
            ExportType.TrackChanges => ApplyExportTypeSuffix(filename, Export.OutputLabel_TrackedChanges),
            ExportType.SideBySide => ApplyExportTypeSuffix(filename, Export.OutputLabel_SideBySide),
            ExportType.ChangesReport => ApplyExportTypeSuffix(filename, Export.OutputLabel_ChangesReport),
            ExportType.DeparturesTable => ApplyExportTypeSuffix(filename, Export.OutputLabel_DeparturesTable),
            ExportType.AiReadyRedline => ApplyExportTypeSuffix(filename, Export.OutputLabel_AiReadyRedline),
            ExportType.Original => ApplyExportTypeSuffix(filename, Export.OutputLabel_OriginalFile),
            ExportType.Revised => ApplyExportTypeSuffix(filename, Export.OutputLabel_ModifiedFile),
            ExportType.OriginalWithHighlights => ApplyExportTypeSuffix(filename, Export.OutputLabel_OriginalWithHighlights),
            ExportType.RevisedWithHighlights => ApplyExportTypeSuffix(filename, Export.OutputLabel_ModifiedWithHighlights),
            ExportType.SideBySideSingleDocument => ApplyExportTypeSuffix(filename, Export.OutputLabel_SingleDocument),
            _ => filename,
        };
    }

    /// <summary>
    /// Generates a filename for an export operation based on context and extension.
    /// </summary>
    public static string GenerateFromContext(PreprocessedComparisonContext context, ENextStepOutputExtension extension, ExportType exportType)
    {
        // Delegates to the viewer path with the same arguments in a different order.
        return GenerateForViewer(context, exportType, extension);
    }

    /// <summary>
    /// Validates and ensures a filename doesn't exceed maximum length.
    /// </summary>
    public static string ValidateFilename(string filename, int? maxLength = null)
    {
        // A null limit, or a name already within it, is returned unchanged.
        if (maxLength == null || filename.Length <= maxLength) return filename;

        string ext = Path.GetExtension(filename);
        string withoutExt = Path.GetFileNameWithoutExtension(filename);

        // The extension is kept whole and only the stem is cut. Example: "report.pdf" with limit 8
        // leaves 4 characters for the stem and gives "repo.pdf".
        int availableLength = maxLength.Value - ext.Length;
        // When the extension alone fills the limit, the stem is replaced: "report.pdf" with limit
        // 3 gives "export.pdf".
        if (availableLength <= 0) return $"export{ext}";

        return string.Concat(withoutExt.AsSpan(0, Math.Min(withoutExt.Length, availableLength)), ext.AsSpan());
    }

    /// <summary>
    /// Sanitizes a filename for use across diverse DMS platforms.
    /// </summary>
    public static string MakeSafeFilename(string filename) => SanitizeFilename(filename);

    #region Private Implementation

    private static FileName GenerateFallbackFilenameViewer(PreprocessedComparisonContext context, ExportType exportType)
    {
        // Names are sanitized before joining, so dots and commas inside the display names become
        // underscores.
        string baseFilename = SanitizeFilename(context.LeftInput?.DisplayFileName?.WithoutExt ?? "document1");
        string secondFilename = SanitizeFilename(context.RightInput?.DisplayFileName?.WithoutExt ?? "document2");
        return CreateFallbackFilename(baseFilename, secondFilename, exportType);
    }

    private static FileName GenerateFallbackFilenameBackground(BackgroundComparisonJob job, ExportType exportType)
    {
        string baseFilename = SanitizeFilename(job.ComparisonContext?.LeftInput?.DisplayFileName?.WithoutExt ?? "document1");
        string secondFilename = SanitizeFilename(job.ComparisonContext?.RightInput?.DisplayFileName?.WithoutExt ?? "document2");
        return CreateFallbackFilename(baseFilename, secondFilename, exportType);
    }

    private static FileName CreateFallbackFilename(string baseFilename, string secondFilename, ExportType exportType)
    {
        // Create a simple filename based on the workflow
        string comparisonName = CreateComparisonName(baseFilename, secondFilename);
        
        // Example: sanitized names "Lease" and "Lease_v2" give "Lease vs Lease_v2" for Redline,
        // and "Lease vs Lease_v2 - " plus the tracked-changes label for TrackChanges. Original and
        // Revised use just one side's name, and unlisted types append the enum name.
        string filenameWithoutExt = exportType switch
        {
            ExportType.Redline => comparisonName,
            ExportType.ChangedPages => $"{comparisonName} - {Export.OutputLabel_ChangedPagesOnly}",
            ExportType.TrackChanges => $"{comparisonName} - {Export.OutputLabel_TrackedChanges}",
            ExportType.Original => baseFilename,
            ExportType.Revised => secondFilename,
            ExportType.SideBySide => $"{comparisonName} - {Export.OutputLabel_SideBySide}",
            ExportType.ChangesReport => $"{comparisonName} - {Export.OutputLabel_ChangesReport}",
            ExportType.DeparturesTable => $"{comparisonName} - {Export.OutputLabel_DeparturesTable}",
            ExportType.AiReadyRedline => $"{comparisonName} - {Export.OutputLabel_AiReadyRedline}",
            ExportType.SideBySideSingleDocument => $"{comparisonName} - {Export.OutputLabel_SingleDocument}",
            ExportType.OriginalWithHighlights => $"{baseFilename} - {Export.OutputLabel_OriginalWithHighlights}",
            ExportType.RevisedWithHighlights => $"{secondFilename} - {Export.OutputLabel_ModifiedWithHighlights}",
            _ => $"{comparisonName} - {exportType}",
        };
        
        // No length limit is passed, so fallback names are not truncated here.
        return CreateFileNameWithExtension(filenameWithoutExt, null);
    }

    private static string CreateComparisonName(string baseFilename, string secondFilename)
    {
        // Identical names collapse to one, so a comparison of a file with itself is not named "X
        // vs X".
        if (baseFilename == secondFilename)
        {
            return secondFilename;
        }
        return $"{baseFilename} vs {secondFilename}";
    }

    private static string ApplyExportTypeSuffix(string filename, string suffix)
    {
        return $"{filename} - {suffix}";
    }

    /// <summary>
    /// Example of the optional cap: a limit of 100 gives min(80, 200) = 80 allowed characters. A
    /// longer name then keeps its first 70 characters plus "...", for 73 in total.
    /// </summary>
    private static FileName CreateFileNameWithExtension(string filenameWithoutExt, int? maxSafeLength = null)
    {
        if (maxSafeLength.HasValue)
        {
            // Apply length constraints directly
            int safeMaxLength = Math.Min(maxSafeLength.Value - 20, 200); // Conservative estimate
            if (filenameWithoutExt.Length > safeMaxLength)
            {
                int truncateAmount = safeMaxLength - 10; // Leave room for ellipsis
                filenameWithoutExt = string.Concat(filenameWithoutExt.AsSpan(0, Math.Max(10, truncateAmount)), "...".AsSpan());
            }
        }
        return FileName.Create(filenameWithoutExt);
    }

    /// <summary>
    /// Returns the given FileName object itself rather than a rebuilt one, so its extension is
    /// still there for callers that need it.
    /// </summary>
    private static FileName EnsureValidFileName(FileName? inputFileName)
    {
        // For viewer exports (Original/Revised), use the actual input filename if available
        if (inputFileName == null)
        {
            return FileName.Create("document"); // Fallback
        }

        // Return the original FileName object as-is to preserve extension
        return inputFileName;
    }

    /// <summary>
    /// Null or empty input becomes "document". Each character the platform reports as invalid in
    /// file names turns into "_", and then dots and commas do too; for example, "Q1 report, v2.1"
    /// becomes "Q1 report_ v2_1". Through MakeSafeFilename a full name loses its extension dot as
    /// well, so "memo.pdf" becomes "memo_pdf".
    /// </summary>
    private static string SanitizeFilename(string filename)
    {
        if (string.IsNullOrEmpty(filename))
            return "document";

        // Remove invalid characters
        char[] invalidChars = Path.GetInvalidFileNameChars();
        string sanitized = filename;
        foreach (char c in invalidChars)
        {
            sanitized = sanitized.Replace(c, '_');
        }

        // Replace problematic characters like dots and commas
        sanitized = sanitized.Replace('.', '_').Replace(',', '_');

        return sanitized;
    }

    #endregion
}
