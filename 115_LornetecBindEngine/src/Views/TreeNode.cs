using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Views;

/// <summary>The bundle tree: sections holding child nodes, and entries each carrying one
/// bundle entry.</summary>
internal abstract record TreeNode(string Id)
{
    public string Id { get; init; } = Id;
}

internal sealed record TreeSection(
    string Id,
    string Title,
    string Numbering,
    string Party,
    IReadOnlyList<TreeNode> Children)
    : TreeNode(Id);

/// <summary>
/// An entry node takes its Id from the entry it carries, so the two never differ.
/// </summary>
internal sealed record TreeEntry(
    Entry Entry)
    : TreeNode(Entry.Id);
