/*
 * Holds the scanned metadata for each file, plus issues, and flattens it into one ScanItem per
 * entry paired with its file.
 */
using System.Linq;
using FSPath = Lornetec.Utilities.NetStandard.Files.FilePath;

namespace Lornetec.Sweeper.Engine.Reports;

public record ScanReport(IReadOnlyList<FileSummary> Files, IReadOnlyList<IssueItem> Issues) : IIssuesReport
{
    public IEnumerable<ScanItem> Entries =>
        Files.SelectMany(f => f.Metadata, (f, e) => new ScanItem(f.Resource, e));
}
