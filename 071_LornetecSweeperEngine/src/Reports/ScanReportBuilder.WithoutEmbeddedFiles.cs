/*
 * Gathers scanned metadata entries and issues per resource path and groups them into a ScanReport
 * with one FileSummary per path. FileScanBuilder, from WithPath, binds a path and forwards each
 * call; AddChild extends that path by a child id first.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Sweeper.Engine.Reports;

internal class ScanReportBuilder(): IReportBuilder<ScanReport>
{
    private readonly List<IssueItem> _issues = [];

    private readonly Dictionary<ResourcePath, HashSet<MetadataEntry>> _entries = new();

    public FileScanBuilder WithPath(ResourcePath path)
    {
        return new FileScanBuilder(this, path);
    }

    public void Add(ResourcePath path, Issue issue)
    {
        _issues.Add(new IssueItem(path, issue));
    }

    public void Add(ResourcePath path, MetadataEntry? entry = null)
    {
        if (!_entries.TryGetValue(path, out var entries))
        {
            _entries[path] = entries = [];
        }

        // A null entry still registers the path, so a file without metadata gets an empty
        // FileSummary.
        if (entry != null)
        {
            entries.Add(entry);
        }
    }

    public ScanReport BuildReport()
    {
        // A path reported only through issues gets no FileSummary.
        var files = _entries
            .Select(kv => new FileSummary(kv.Key, kv.Value))
            .ToList();

        return new ScanReport(files, _issues);
    }
}

internal record FileScanBuilder(ScanReportBuilder Report, ResourcePath Path)
{
    public void Add(Issue issue)
    {
        Report.Add(Path, issue);
    }

    public void Add(MetadataEntry entry)
    {
        Report.Add(Path, entry);
    }

    public void AddChild(string childPath, MetadataEntry entry)
    {
        Report.Add(Path.Extend(ResourceId.From(childPath)), entry);
    }

    public void AddChild(string childPath, Issue issue)
    {
        Report.Add(Path.Extend(ResourceId.From(childPath)), issue);
    }
}
