/*
 * Holds the cleaning result for each file, plus issues, and flattens it into one CleanItem per
 * entry paired with its file.
 */
using System.Linq;
using Lornetec.Sweeper.Engine.Policies;

namespace Lornetec.Sweeper.Engine.Reports;

public record CleaningReport(
    IReadOnlyList<FileCleanSummary> Files,
    IReadOnlyList<IssueItem> Issues
) : IIssuesReport
{
    public IEnumerable<CleanItem> Entries =>
        Files.SelectMany(f => f.Entries, (f, e) => new CleanItem(f.Resource, e.Entry, e.Action));
}
