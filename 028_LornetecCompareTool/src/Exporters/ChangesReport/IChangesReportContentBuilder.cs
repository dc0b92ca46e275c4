using System.Threading.Tasks;
using Lornetec.CompareTool.ComparisonDisplay.Services;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.Exporters.ChangesReport;

/// <summary>
/// Defines an abstraction for generating a content for changes report exports.
/// </summary>
public interface IChangesReportContentBuilder
{
    /// <summary>
    /// Generates content for the Changes Report export based on the specified format.
    /// </summary>
    Task<string> GenerateContentAsync(
        ComparisonId comparisonId,
        string format,
        bool includeAllChanges,
        ChangesReportAudience audience,
        FilePath? changeListPath = null,
        ComparisonDataFormat dataFormat = ComparisonDataFormat.Docx);
}
