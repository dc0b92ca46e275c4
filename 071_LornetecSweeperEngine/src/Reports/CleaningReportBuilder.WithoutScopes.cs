/*
 * Gathers cleaned metadata entries and issues per resource path, then flattens them into a
 * CleaningReport. FileCleaningBuilder, from WithPath, binds one path and forwards each Add to this
 * builder; its AddChild overloads first extend that path by a child id.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Sweeper.Engine.Reports;

internal class CleaningReportBuilder(): IReportBuilder<CleaningReport>
{
    private readonly Dictionary<ResourcePath, HashSet<Item>> _entries = new();

    private readonly List<IssueItem> _issues = [];

    public FileCleaningBuilder WithPath(ResourcePath path)
    {
        return new FileCleaningBuilder(this, path);
    }

    public void Add(ResourcePath path, Issue issue)
    {
        _issues.Add(new IssueItem(path, issue));
    }

    public void Add(ResourcePath path, MetadataEntry entry, CleaningAction action)
    {
        if (!_entries.TryGetValue(path, out var entries))
        {
            // The first entry for a path creates its set, and an Item equal to one already stored
            // is not added again.
            _entries[path] = entries = [];
        }

        entries.Add(new Item(entry, action));
    }

    public CleaningReport BuildReport()
    {
        // Yields one CleanItem per stored entry-action pair, tagged with its path.
        var entries = _entries
            .SelectMany(kv => kv.Value.Select(e => new CleanItem(kv.Key, e.Entry, e.Action)))
            .ToList();

        return new CleaningReport(entries, _issues);
    }

    private record Item(MetadataEntry Entry, CleaningAction Action);
}

internal record FileCleaningBuilder(CleaningReportBuilder Report, ResourcePath Path)
{
    public void Add(Issue issue)
    {
        Report.Add(Path, issue);
    }

    public void Add(MetadataEntry entry, CleaningAction action)
    {
        Report.Add(Path, entry, action);
    }

    public void AddChild(string childPath, MetadataEntry entry, CleaningAction action)
    {
        Report.Add(Path.Extend(ResourceId.From(childPath)), entry, action);
    }

    public void AddChild(string childPath, Issue issue)
    {
        Report.Add(Path.Extend(ResourceId.From(childPath)), issue);
    }
}
