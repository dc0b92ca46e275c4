using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using ElraVan.WebHost.ComparisonViewer;
using Lornetec.Utilities.NetStandard.Files;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.CompareTool.Exporters.Preparation;

/// <summary>
/// Builds export targets from a finished comparison result. Callers must handle an empty list,
/// because unsupported or unavailable types give no target. PreparePrimaryAsync likewise returns an
/// empty list when the output has no native document.
/// </summary>
public interface IExportTargetsPreparer
{
    /// <summary>
    /// Prepare export targets for a given comparison result.
    /// </summary>
    /// <param name="comparisonResult">
    /// Result to use for composing the export targets.
    /// </param>
    /// <param name="exportTypes">
    /// Requested export-target types.
    /// </param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>
    /// Delivered export targets. The result may be empty.
    /// </returns>
    Task<IReadOnlyList<ExportTarget>> PrepareAsync(
        IComparisonResult comparisonResult,
        IReadOnlyList<CompareFileType> exportTypes,
        CancellationToken ct = default);

    /// <summary>
    /// Prepares the primary native comparison document.
    /// </summary>
    /// <param name="comparisonResult">Result to prepare.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Primary native targets when the comparison output can provide one.</returns>
    Task<IReadOnlyList<ExportTarget>> PreparePrimaryAsync(
        IComparisonResult comparisonResult,
        CancellationToken ct = default);
}
