using Lornetec.Sweeper.Types.Transport;

namespace Lornetec.Sweeper.Types.Extensions;

/// <summary>
/// Builders for report DTOs that carry no entries, only issues.
/// </summary>
public static class RefusedReports
{
    /// <summary>
    /// An empty scan report carrying only the given issues.
    /// </summary>
    public static ScanReportDto Scan(params IssueDto[] issues) =>
        new()
        {
            Entries = new List<ScanEntriesDto>(),
            Issues = issues.ToList(),
        };

    /// <summary>
    /// An empty cleaning report carrying only the given issues.
    /// </summary>
    public static CleaningReportDto Cleaning(params IssueDto[] issues) =>
        new()
        {
            Entries = new List<CleanEntriesDto>(),
            Issues = issues.ToList(),
        };
}
