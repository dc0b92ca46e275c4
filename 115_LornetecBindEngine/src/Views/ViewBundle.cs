using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Views;

/// <summary>One bundle in a view document: the catalog row, the assembled tree, and the
/// entries flattened once.</summary>
internal sealed record ViewBundle(Bundle Row, TreeSection Root)
{
    /// <summary>
    /// Filled on the first read of Entries and reused on later reads.
    /// </summary>
    private IReadOnlyList<Entry>? _entries;

    public string Id => Row.Id;
    public string Name => Row.Name;
    public BundleState State => Row.State;
    public RevisionKind? RevisionKind => Row.RevisionKind;
    public string? AudienceId => Row.AudienceId;
    public IReadOnlyList<Final> Finals => Row.Finals;
    /// <summary>
    /// The last final in list order counts as latest; null when there are none.
    /// </summary>
    public Final? Latest => Row.Finals.Count > 0 ? Row.Finals[^1] : null;

    /// <summary>The payload entries in tree order.</summary>
    public IReadOnlyList<Entry> Entries => _entries ??= ViewTree.EntriesOf(Root);
}
