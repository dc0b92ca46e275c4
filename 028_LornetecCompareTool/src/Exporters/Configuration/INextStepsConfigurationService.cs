using System.Collections.Generic;
using Lornetec.CompareTool.BackgroundWorker.JobManagement;
using Lornetec.CompareTool.BackgroundWorker.JobManagement.Enhancement;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.Dms;
using ElraVan.WebHost;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;

namespace Lornetec.CompareTool.Exporters.Configuration
{
    /// <summary>
    /// Service for building next steps categories.
    /// </summary>
    public interface INextStepsConfigurationService
    {
        /// <summary>
        /// Builds next steps for the viewer.
        /// </summary>
        /// <param name="context">Preprocessed comparison context with all dependencies.</param>
        /// <param name="exporters">List of available exporters.</param>
        /// <param name="changedPages">Optional list of changed page numbers.</param>
        /// <param name="disabledTypes">Optional list of disabled export types.</param>
        /// <param name="isWorkbook">Whether current comparison is for a workbook.</param>
        /// <param name="isSlides">Whether current comparison is for slides.</param>
        /// <param name="unavailableTypes">Optional list of unavailable export types.</param>
        /// <returns>Enumerable of category groups with tiles.</returns>
        IEnumerable<INextStepCategory> BuildForViewer(PreprocessedComparisonContext context, List<IOutputExporter> exporters, List<int> changedPages = null, HashSet<ExportType> disabledTypes = null, bool isWorkbook = false, bool isSlides = false, HashSet<ExportType> unavailableTypes = null, IComparisonResult comparisonResult = null, RedlineCompareWindowTempFilesSet redlineTempFiles = null);

        /// <summary>
        /// Builds next steps for direct/simple mode without session dependencies.
        /// </summary>
        /// <param name="exporters">List of available exporters.</param>
        /// <param name="disabledTypes">Optional list of disabled export types.</param>
        /// <param name="unavailableTypes">Optional list of unavailable export types.</param>
        /// <returns>Tile categories with exporters populated.</returns>
        IEnumerable<INextStepCategory> BuildForDirect(
            List<IOutputExporter> exporters,
            HashSet<ExportType> disabledTypes = null,
            HashSet<ExportType> unavailableTypes = null);

        /// <summary>
        /// Builds next steps for background jobs without UI/presenter dependencies.
        /// </summary>
        /// <param name="job">The background job.</param>
        /// <param name="exporters">List of available exporters.</param>
        /// <param name="enhancementServices">Optional list of enhancement services.</param>
        /// <returns>Tile categories with exporters populated.</returns>
        IEnumerable<INextStepCategory> BuildForBackground(
            BackgroundComparisonJob job,
            IEnumerable<IOutputExporter> exporters,
            IEnumerable<IComparisonEnhancementService> enhancementServices = null);
    }
}
