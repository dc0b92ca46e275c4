using Lornetec.CompareRunner;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.Exporters.Composition;
using Lornetec.CompareTool.Exporters.FileGeneration;
using Lornetec.Utilities.NetStandard.Files;
using System;
using System.Threading.Tasks;

namespace Lornetec.CompareTool.Exporters;

/// <summary>
/// Defines the contract for generating export outputs based on specified export types and file names.
/// </summary>
public interface IExportOutputGenerator
{
    /// <summary>
    /// Processes the provided data and writes the specified export output to the target file name.
    /// </summary>
    /// <remarks>
    /// The processing strategy is determined by the <paramref name="executionContext"/> parameter.
    /// </remarks>
    /// <param name="exportType">The type of export to perform.</param>
    /// <param name="targetFileName">The target file name, including its extension, to write the output to.</param>
    /// <param name="availableFiles">Available source files for export processing.</param>
    /// <param name="comparisonMetadata">Metadata about the comparison including file paths and display information.</param>
    /// <param name="executionContext">The execution context determining processing strategy.</param>
    /// <param name="viewerRequestClient">Optional viewer communication client.</param>
    /// <param name="summaryPagePosition">Where to include a summary page in supported exports.</param>
    /// <param name="changesReportPosition">Position of changes report content.</param>
    /// <param name="changesReportContents">Which changes to include in the report: <c>"filtered"</c> (default) or <c>"all"</c>.</param>
    /// <param name="onFileConverted">
    /// Optional callback invoked after a derived file has been published.
    /// The arguments are the artifact identifier, derived path, and source path.
    /// </param>
    /// <param name="includeChangedPagesFirstPage">Whether to include the changed pages first page.</param>
    /// <returns>Asynchronous task producing the resulting file path on success.</returns>
    Task<FilePath> GenerateExportAsync(
        ExportType exportType,
        FileName targetFileName,
        AvailableFiles availableFiles,
        ComparisonMetadata comparisonMetadata,
        ExportExecutionContext executionContext = ExportExecutionContext.Direct,
        IViewerRequestClient? viewerRequestClient = null,
        NewPagePosition summaryPagePosition = default,
        NewPagePosition changesReportPosition = default,
        string changesReportContents = "filtered",
        Action<string, FilePath, FilePath>? onFileConverted = null,
        bool includeChangedPagesFirstPage = false);
}
