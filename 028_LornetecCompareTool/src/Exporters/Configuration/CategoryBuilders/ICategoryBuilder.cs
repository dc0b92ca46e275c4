using Lornetec.CompareTool.BackgroundWorker.JobManagement;
using Lornetec.CompareTool.ComparisonProgress;
using Lornetec.CompareTool.Core;
using Lornetec.Dms;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;
using System.Collections.Generic;
using ElraVan.WebHost;

namespace Lornetec.CompareTool.Exporters.Configuration.CategoryBuilders;

/// <summary>
/// Interface for builders that create categorized export option groups.
/// Each builder is responsible for a specific category of related exports.
/// </summary>
public interface ICategoryBuilder
{
    /// <summary>
    /// Determines if this builder can handle the given export capabilities.
    /// </summary>
    /// <param name="capabilities">The export capabilities of the exporter.</param>
    /// <returns>True if this builder can create exports for the capabilities.</returns>
    bool CanHandle(ExportCapabilities capabilities);
    
    /// <summary>
    /// Creates a category of exports for the specified exporter.
    /// </summary>
    /// <param name="exporter">The output exporter for which to create exports.</param>
    /// <param name="capabilities">The export capabilities of the exporter.</param>
    /// <param name="artifacts">The export artifacts with physical file paths.</param>
    /// <param name="defaultSummaryPagePosition">Default summary page position.</param>
    /// <returns>The option category.</returns>
    INextStepCategory BuildCategory(
        IOutputExporter exporter,
        ExportCapabilities capabilities,
        ExportArtifacts artifacts,
        CompareRunner.NewPagePosition defaultSummaryPagePosition,
        HashSet<ExportType>? disabledTypes = null,
        HashSet<ExportType>? unavailableTypes = null,
        bool defaultIncludeChangedPagesFirstPage = false);
    
    /// <summary>
    /// Creates a category with context about the comparison.
    /// </summary>
    /// <param name="exporter">The output exporter.</param>
    /// <param name="capabilities">The export capabilities of the exporter.</param>
    /// <param name="artifacts">The export artifacts with file paths.</param>
    /// <param name="defaultSummaryPagePosition">Default summary page position.</param>
    /// <param name="backgroundJob">Optional background job for context (null when not available).</param>
    /// <returns>The category with context-specific options.</returns>
    INextStepCategory BuildCategoryWithContext(
        IOutputExporter exporter,
        ExportCapabilities capabilities,
        ExportArtifacts artifacts,
        CompareRunner.NewPagePosition defaultSummaryPagePosition,
        BackgroundComparisonJob? backgroundJob = null,
        HashSet<ExportType>? disabledTypes = null,
        HashSet<ExportType>? unavailableTypes = null,
        bool defaultIncludeChangedPagesFirstPage = false);
    
    /// <summary>
    /// Creates a category in the viewer context where comparison context is available.
    /// </summary>
    /// <param name="exporter">The output exporter for native export.</param>
    /// <param name="capabilities">Cached capabilities of the exporter.</param>
    /// <param name="artifacts">The export artifacts with file paths.</param>
    /// <param name="viewerContext">The viewer comparison context.</param>
    /// <param name="defaultSummaryPagePosition">Default summary page position.</param>
    /// <param name="disabledTypes">Output types that are rendered disabled.</param>
    /// <param name="unavailableTypes">Export types unavailable for this comparison.</param>
    /// <returns>The category with viewer context options.</returns>
    INextStepCategory BuildCategoryWithViewerContext(
        IOutputExporter exporter,
        ExportCapabilities capabilities,
        ExportArtifacts artifacts,
        PreprocessedComparisonContext viewerContext,
        CompareRunner.NewPagePosition defaultSummaryPagePosition,
        HashSet<ExportType>? disabledTypes = null,
        HashSet<ExportType>? unavailableTypes = null,
        bool defaultIncludeChangedPagesFirstPage = false);
}
