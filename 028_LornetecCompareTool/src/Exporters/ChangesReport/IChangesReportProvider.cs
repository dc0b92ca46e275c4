using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.ComparisonDisplay.Services;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.Exporters.ChangesReport;

/// <summary>
/// Defines the audience for changes report content generation.
/// </summary>
public enum ChangesReportAudience
{
    /// <summary>
    /// Content for in-app display.
    /// </summary>
    Display,

    /// <summary>
    /// Content for data export.
    /// </summary>
    Data
}

/// <summary>
/// Provides generation of changes reports.
/// </summary>
public interface IChangesReportProvider
{
    /// <summary>
    /// Gets a value indicating whether this provider is available.
    /// </summary>
    bool IsAvailable { get; }

    /// <summary>
    /// Generates a changes report for the given request.
    /// </summary>
    Task<ChangesReportResult> GenerateAsync(ChangesReportRequest request, CancellationToken ct = default);
}
