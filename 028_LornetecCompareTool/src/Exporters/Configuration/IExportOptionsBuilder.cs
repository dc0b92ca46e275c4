using Lornetec.CompareTool.BackgroundWorker.JobManagement;
using Lornetec.CompareTool.BackgroundWorker.JobManagement.Enhancement;
using Lornetec.CompareTool.ComparisonProgress;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.Dms;
using Lornetec.CompareTool.Exporters.Configuration.CategoryBuilders;
using Lornetec.Utilities.NetStandard.Files;
using System.Collections.Generic;
using Lornetec.CompareTool.CompareSelector;
using ElraVan.WebHost;

namespace Lornetec.CompareTool.Exporters.Configuration;

/// <summary>
/// Builds next-step categories and options for different execution contexts.
/// </summary>
public interface IExportOptionsBuilder
{
    /// <summary>
    /// Builds export options for viewer context.
    /// </summary>
    /// <param name="context">The comparison context.</param>
    /// <param name="exporters">Available output exporters.</param>
    /// <param name="changedPages">Optional pages with changes to export.</param>
    /// <param name="disabledTypes">Output types that are rendered disabled.</param>
    /// <param name="isWorkbook">Whether the comparison origin is an Excel workbook.</param>
    /// <param name="isSlides">Whether the comparison origin is a PowerPoint presentation.</param>
    /// <param name="unavailableTypes">Export types unavailable for this comparison.</param>
    /// <param name="comparisonResult">Optional comparison result.</param>
    /// <param name="redlineTempFiles">Optional redline temporary files set.</param>
    /// <returns>The next-step categories for viewer context.</returns>
    IEnumerable<INextStepCategory> BuildForViewer(
        PreprocessedComparisonContext context,
        List<IOutputExporter> exporters,
        List<int>? changedPages = null,
        HashSet<ExportType>? disabledTypes = null,
        bool isWorkbook = false,
        bool isSlides = false,
        HashSet<ExportType>? unavailableTypes = null,
        IComparisonResult? comparisonResult = null,
        RedlineCompareWindowTempFilesSet? redlineTempFiles = null);

    /// <summary>
    /// Builds export options for the combined departures table workflow.
    /// </summary>
    /// <param name="exporters">Available output exporters.</param>
    /// <returns>The next-step categories for the combined departures workflow.</returns>
    IEnumerable<INextStepCategory> BuildForCombinedDepartures(List<IOutputExporter> exporters);

    /// <summary>
    /// Builds export options for direct context.
    /// </summary>
    /// <param name="exporters">Available output exporters.</param>
    /// <param name="disabledTypes">Output types that are rendered disabled.</param>
    /// <param name="unavailableTypes">Export types unavailable for this comparison.</param>
    /// <returns>The next-step categories for direct context.</returns>
    IEnumerable<INextStepCategory> BuildForDirect(
        List<IOutputExporter> exporters,
        HashSet<ExportType>? disabledTypes = null,
        HashSet<ExportType>? unavailableTypes = null);

    /// <summary>
    /// Builds export options for background context.
    /// </summary>
    /// <param name="job">The background comparison job.</param>
    /// <param name="exporters">Available output exporters.</param>
    /// <param name="enhancementServices">Optional comparison enhancement services.</param>
    /// <returns>The next-step categories for background context.</returns>
    IEnumerable<INextStepCategory> BuildForBackground(
        BackgroundComparisonJob job,
        IEnumerable<IOutputExporter> exporters,
        IEnumerable<IComparisonEnhancementService>? enhancementServices = null);
}
