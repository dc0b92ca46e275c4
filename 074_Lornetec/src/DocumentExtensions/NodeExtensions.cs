using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Aspose.Words;

namespace DocumentExtensions
{
  internal static class NodeExtensions
  {
    public static IEnumerable<Node> EnumerateParents(this Revision revision)
    {
      // Yields the revision's parent first, then each ancestor up to the root.
      Node parent = revision.ParentNode;
      while (parent is not null)
      {
        yield return parent;
        parent = parent.ParentNode;
      }
    }

    public static bool HasAncestorOfType(this Node node, NodeType nodeType)
    {
      // The result is true only when some ancestor has the given type.
      return node.GetAncestor(nodeType) is not null;
    }

    public static bool IsDescendantOfAny(this Node node, params NodeType[] nodeTypes)
    {
      // True when the node has an ancestor of at least one of the given types.
      return nodeTypes.Any(node.HasAncestorOfType);
    }
  }
}
