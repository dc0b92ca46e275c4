using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Sweeper.Engine.Reports;

/// <summary>
/// Represents a report generated from the scanning of documents using the Sweeper engine.
/// </summary>
public record ScanReport(IReadOnlyList<FileSummary> Files, IReadOnlyList<IssueItem> Issues) : IIssuesReport
{
    /// <summary>
    /// Gets the complete list of metadata entries found across all scanned files.
    /// </summary>
    public IEnumerable<ScanItem> Entries => 
        Files.SelectMany(f => f.Metadata, (f, e) => new ScanItem(f.Resource, e));
}

/// <summary>
/// Represents the report generated from a cleaning operation performed by the Sweeper engine.
/// </summary>
/// <param name="Entries">The list of metadata items that were cleaned</param>
/// <param name="Issues">The list of any issues encountered during the cleaning process</param>
public record CleaningReport(IReadOnlyList<CleanItem> Entries, IReadOnlyList<IssueItem> Issues)
    : IIssuesReport;
