using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;
using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.CompareTool.ComparisonDisplay.Services;

/// <summary>
/// Centralizes IdealData generation and registration for comparison viewer consumption.
/// This service ensures IdealData is generated once per document pair and reused across
/// all viewer sessions and export operations.
/// </summary>
public interface IIdealDataService
{
    /// <summary>
    /// Gets the IdealData file path for a viewer if available.
    /// Used by ComparisonViewerPanel to ensure viewer loads IdealData on initial load.
    /// </summary>
    /// <param name="comparisonId">Identifier for the comparison whose IdealData to retrieve.</param>
    /// <returns>
    /// Path to the viewer IdealData JSON file, or <c>null</c> if not available.
    /// </returns>
    string TryGetViewerIdealDataPath(string comparisonId);
    
    /// <summary>
    /// Converts raw comparison data to IdealData format for viewer consumption.
    /// </summary>
    /// <param name="rawDataFilePath">Path to the raw comparison data file.</param>
    /// <param name="dataFormat">Format of the raw comparison data.</param>
    /// <param name="cancellationToken">Token to cancel the conversion operation.</param>
    /// <returns>
    /// Task containing the path to the generated IdealData file, or <c>null</c> if conversion fails.
    /// </returns>
    Task<string?> TryConvertToIdealFormatAsync(
        string rawDataFilePath,
        ComparisonDataFormat dataFormat,
        CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Converts raw comparison data to IdealData format and registers it for shared viewer access.
    /// This is used to ensure that export operations reuse the same IdealData
    /// as the viewer, preventing duplicate IdealData generation for the same document pair.
    /// </summary>
    /// <param name="rawDataFilePath">The file path to the raw comparison data file.</param>
    /// <param name="dataFormat">The format of the raw comparison data.</param>
    /// <param name="comparisonId">Identifier for the comparison being processed. Used for IdealDataPath storage/lookup.</param>
    /// <param name="viewerConfig">Viewer configuration used to generate IdealData with consistent settings.</param>
    /// <remarks>
    /// Unlike <see cref="TryConvertToIdealFormatAsync"/>, this method accepts a configuration parameter
    /// to ensure the IdealData matches the export window's viewer settings.
    /// </remarks>
    /// <returns>
    /// The file path to the generated IdealData file, or <c>null</c> if conversion fails.
    /// </returns>
    string? ConvertAndRegisterForViewer(
        string rawDataFilePath, 
        ComparisonDataFormat dataFormat,
        string comparisonId,
        ElraVan.WebHost.ComparisonViewer.ComparisonViewerConfig viewerConfig);
}
