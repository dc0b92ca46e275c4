/*
 * Holds one ID and its parent path; ToList walks parent links up to the root and returns the IDs
 * root-first.
 */
namespace Lornetec.Sweeper.Engine.Reports;

using System.Collections.Generic;
using Lornetec.Utilities.NetStandard.Files;

public sealed record ResourceNode(ResourcePath Parent, ResourceId Path) : ResourcePath
{
    /// <inheritdoc/>
    public override IReadOnlyList<ResourceId> ToList()
    {
        var idList = new List<ResourceId>();

        ResourcePath parent = this;

        while (parent is ResourceNode node)
        {
            idList.Add(node.Path);
            parent = node.Parent;
        }

        // The walk gathers IDs leaf-first; reversing turns [b, a] into [a, b] for a node b under
        // a.
        idList.Reverse();

        return idList;
    }

    /// <summary>
    /// Gets a <see cref="FilePath"/> representation of the path object.
    /// </summary>
    public FilePath FilePath => (FilePath)Path.Id;
}
