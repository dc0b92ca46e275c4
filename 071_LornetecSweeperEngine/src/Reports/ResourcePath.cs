namespace Lornetec.Sweeper.Engine.Reports;

using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

/// <summary>
/// Hierarchy of <see cref="ResourceId"/> instances.
///
/// <para>
/// This data type is implemented as a singly-linked-list of nodes. Each node contains a
/// <see cref="ResourceId"/> instance that is the <see cref="ResourceNode.Path"/> itself and a
/// <see cref="ResourceNode.Parent"/> node that identifies the node's parent.
/// </para>
///
/// <para>
/// The nodes data structure is immutable.
/// </para>
///
/// <para>
/// The root node is represented as a <c>null</c> node of type <see cref="ResourceRoot"/>. This data
/// structure is equivalent to a nullable <see cref="ResourcePath"/>.
/// </para>
/// </summary>
public abstract record ResourcePath
{
    /// <summary>
    /// Creates a new node directly below the root from the given file path.
    /// </summary>
    ///
    /// <param name="path">File path to use to create the node.</param>
    ///
    /// <returns>New node based on the given file path.</returns>
    public static ResourceNode From(FilePath path)
        => new ResourceNode(new ResourceRoot(), ResourceId.From(path));

    /// <summary>
    /// Creates a new node from the given list of <see cref="FilePath"/> components.
    /// </summary>
    ///
    /// <param name="components">
    /// List of <see cref="FilePath"/> components to use to create a node.
    /// </param>
    ///
    /// <returns>New node based on the given component list.</returns>
    public static ResourcePath From(IEnumerable<string> components)
    {
        // Starting from the root means an empty sequence returns a bare ResourceRoot rather than a
        // node, which is why this overload returns ResourcePath instead of ResourceNode.
        ResourcePath nodes = new ResourceRoot();

        // Each component becomes the child of the node built before it, so the first component
        // sits directly below the root and the last one is the returned leaf. For example,
        // ["a.zip", "b.docx"] gives root, then a.zip, then b.docx, and pretty-prints as "a.zip ::
        // b.docx".
        foreach (var component in components)
            nodes = new ResourceNode(nodes, ResourceId.From((FilePath)component));

        return nodes;
    }

    /// <summary>
    /// Creates a new <see cref="ResourceNode"/> that extends the current node.
    /// </summary>
    ///
    /// <param name="id">ID to use to extend the node.</param>
    ///
    /// <returns><see cref="ResourceNode"/> created from the current node and the given ID.</returns>
    public ResourceNode Extend(ResourceId id) => new ResourceNode(this, id);

    /// <summary>
    /// Converts the node to a list of IDs.
    /// </summary>
    ///
    /// <returns>Node coverted to list of IDs.</returns>
    public abstract IReadOnlyList<ResourceId> ToList();

    /// <summary>
    /// Gets a one-line human-readable string representing the full path identified by the node.
    /// </summary>
    ///
    /// <returns>
    /// One-line human-readable string representing the path identified by the node.
    /// </returns>
    public string ToPrettyString() => ToList().Select(p => p.Id).StringJoin(" :: ");
}
