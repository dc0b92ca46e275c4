/*
 * Collects cleaned metadata entries and issues for each resource path, then builds a
 * CleaningReport. FileCleaningBuilder binds one path, so callers can add entries and child entries
 * without repeating it. A scope made by OpenScope gathers data on its own, and that data reaches
 * the parent only when Commit is called.
 */
using Lornetec.Sweeper.Engine.Policies;
using FSPath = Lornetec.Utilities.NetStandard.Files.FilePath;

namespace Lornetec.Sweeper.Engine.Reports;

// For tracking how metadata was cleaned.
class CleaningReportBuilder : ReportBuilder<CleanedEntry>
{
    /// <summary>
    /// This is null for a root builder, and Commit uses that to tell a scope from the root.
    /// </summary>
    private readonly CleaningReportBuilder? _parent;

    public FileCleaningBuilder WithPath(ResourcePath path) => new(this, path);

    public void Add(ResourcePath path, MetadataEntry entry, CleaningAction action) =>
        EntriesOf(path).Add(new CleanedEntry(entry, action));

    /// <summary>
    /// Records every scanned entry as preserved and copies the scan's issues and embedded-file
    /// marks, so a scan result becomes a cleaning report.
    /// </summary>
    public void AddPreserved(ScanReport scan)
    {
        _issues.AddRange(scan.Issues);
        var action = new CleaningAction.Preserve();
        foreach (var file in scan.Files)
        {
            if (file.IsEmbeddedFile)
                MarkEmbeddedFile(file.Resource);
            foreach (var entry in file.Metadata)
                Add(file.Resource, entry, action);
        }
    }

    public CleaningReport BuildReport() =>
        new(
            Files: BuildFiles((path, entries, isEmbeddedFile) => new FileCleanSummary(path, entries, isEmbeddedFile)),
            Issues: _issues
        );

    /// <summary>
    /// Open a sub-scope which tracks its state independently.
    /// </summary>
    private CleaningReportBuilder(CleaningReportBuilder parent) => _parent = parent;

    public CleaningReportBuilder() { }

    public CleaningReportBuilder OpenScope() => new(this);

    public void Commit()
    {
        if (_parent is null)
            throw new InvalidOperationException("Not a scope.");

        // Each path is merged by set union, so an entry the parent already has is not duplicated.
        // Paths new to the parent are added after its existing ones.
        foreach (var (resource, entries) in _entries)
            _parent.EntriesOf(resource).UnionWith(entries);

        // Embedded-file marks and issues are merged too, so a committed scope loses none of its
        // state.
        _parent._embeddedFiles.UnionWith(_embeddedFiles);
        _parent._issues.AddRange(_issues);
    }
}

record FileCleaningBuilder(CleaningReportBuilder Report, ResourcePath Path)
{
    public void Add(Issue issue) => Report.Add(Path, issue);

    public void Add(MetadataEntry entry, CleaningAction action) => Report.Add(Path, entry, action);

    public void AddChild(string childPath, MetadataEntry entry, CleaningAction action) =>
        Report.Add(Path.Extend(ResourceId.From((FSPath)childPath)), entry, action);

    public void AddChild(string childPath, Issue issue) =>
        Report.Add(Path.Extend(ResourceId.From((FSPath)childPath)), issue);
}
