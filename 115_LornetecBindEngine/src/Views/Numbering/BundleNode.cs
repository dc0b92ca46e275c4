/*
 * Abstract base for bundle-tree nodes: an Id plus an init-only Party.
 */
namespace Lornetec.Bind.Engine.Views.Numbering;

internal abstract record BundleNode(string Id)
{
    public string Party { get; init; }
}
