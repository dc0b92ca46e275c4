/*
 * Shared state for the scan and cleaning builders: entry sets keyed by resource path in first-seen
 * order, embedded-file marks and issues.
 */
using FSPath = Lornetec.Utilities.NetStandard.Files.FilePath;

namespace Lornetec.Sweeper.Engine.Reports;

abstract class ReportBuilder<TEntry>
{
    protected readonly OrderedDictionary<ResourcePath, HashSet<TEntry>> _entries = [];
    protected readonly HashSet<ResourcePath> _embeddedFiles = [];
    protected readonly List<IssueItem> _issues = [];

    /// <summary>
    /// Issues go into a separate list, so adding one does not make its path appear among the files.
    /// </summary>
    public void Add(ResourcePath path, Issue issue) => _issues.Add(new IssueItem(path, issue));

    /// <summary>
    /// Creates an empty set the first time a path is seen, so the path is listed even with no
    /// entries.
    /// </summary>
    protected HashSet<TEntry> EntriesOf(ResourcePath path) =>
        _entries.TryGetValue(path, out var s) ? s : _entries[path] = [];

    public void MarkEmbeddedFile(ResourcePath path)
    {
        // Force the resource to appear in the report.
        EntriesOf(path);
        _embeddedFiles.Add(path);
    }

    /// <summary>
    /// Builds one file object for each path, in insertion order.
    /// </summary>
    protected List<TFile> BuildFiles<TFile>(
        Func<ResourcePath, HashSet<TEntry>, bool, TFile> file
    ) =>
        _entries.Select(kv => file(kv.Key, kv.Value, _embeddedFiles.Contains(kv.Key))).ToList();
}
