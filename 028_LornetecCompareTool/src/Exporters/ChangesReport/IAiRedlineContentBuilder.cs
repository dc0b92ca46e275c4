using System.Threading.Tasks;
using Lornetec.CompareTool.ComparisonDisplay.Services;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.Exporters.ChangesReport;

/// <summary>
/// Defines content generation service for AI-ready redline documents.
/// </summary>
public interface IAiRedlineContentBuilder
{
    /// <summary>
    /// Generates AI-optimized redline content.
    /// </summary>
    /// <param name="comparisonId">Identifier for the comparison.</param>
    /// <param name="includeAllChanges">If true, includes all changes; if false, only includes filtered changes.</param>
    /// <param name="title">The title for the document heading.</param>
    /// <param name="changeListPath">Optional path to an existing change list.</param>
    /// <param name="dataFormat">Comparison data format.</param>
    Task<string> GenerateContentAsync(ComparisonId comparisonId, bool includeAllChanges, string? title, FilePath? changeListPath = null, ComparisonDataFormat dataFormat = ComparisonDataFormat.Docx);
}
