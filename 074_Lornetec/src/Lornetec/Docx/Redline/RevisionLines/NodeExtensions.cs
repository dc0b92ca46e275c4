/*
 * Node-tree helpers: one lazily yields a revision's parent and then each ancestor up to the root,
 * the other tests for an ancestor of a given type.
 */
using System.Collections.Generic;
using Aspose.Words;

namespace Lornetec.Docx.Redline.RevisionLines
{
    internal static class NodeExtensions
    {
        public static IEnumerable<Node> GetAncestors(this Revision revision)
        {
            var node = revision.ParentNode;

            while (node != null)
            {
                yield return node;
                node = node.ParentNode;
            }
        }

        public static bool IsDescendantOf(this Node node, NodeType nodeType)
            => node.GetAncestor(nodeType) != null;
    }
}
