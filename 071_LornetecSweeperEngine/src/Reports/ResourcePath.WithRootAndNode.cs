/*
 * Represents a nested resource location as a chain running from an empty root, where each node
 * points to its parent and adds one identifier. Paths are built from a file path or a sequence of
 * path strings, extended one level at a time, and flattened root-first for display joined with "
 * :: ".
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Sweeper.Engine.Reports;

public abstract record ResourcePath
{
    public static ResourceNode From(FilePath path) => new(new ResourceRoot(), ResourceId.From(path));

    public static ResourcePath From(IEnumerable<string> components)
    {
        ResourcePath path = new ResourceRoot();
        // Each component nests under the previous path, so ["a.zip", "b.docx"] gives
        // Node(Node(Root, a.zip), b.docx); empty input returns the root itself.
        foreach (string component in components)
            path = new ResourceNode(path, ResourceId.From((FilePath)component));

        return path;
    }

    public ResourceNode Extend(ResourceId id) => new(Parent: this, Path: id);
    
    public abstract IReadOnlyList<ResourceId> ToList();

    public string ToPrettyString() => ToList().Select(p => p.Id).StringJoin(" :: ");
}

public sealed record ResourceRoot : ResourcePath
{
    public override IReadOnlyList<ResourceId> ToList() => [];
}

public sealed record ResourceNode(ResourcePath Parent, ResourceId Path) : ResourcePath
{
    public override IReadOnlyList<ResourceId> ToList()
    {
        var result = new List<ResourceId>();
        ResourcePath p = this;
        while (p is ResourceNode node)
        {
            result.Add(node.Path);
            p = node.Parent;
        }

        // Walking parents collects identifiers leaf first, so the list is reversed to read root to
        // leaf.
        result.Reverse();
        return result;
    }

    public FilePath FilePath => (FilePath)Path.Id;
}
