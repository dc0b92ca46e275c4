/*
 * Applies move-related structural changes to a document element tree. Run first calls
 * ReconcileParagraphCounts, which annotates the direct children of every block-level content
 * container and merges each moved-from group into one paragraph. Run then walks all descendants in
 * post order, deleting, unwrapping or collapsing elements. Those decisions rest on the sets in
 * ForwardSweep.PassAResult and on the caller's hasMoveFrom flag. The annotations added by
 * TagCellChildMoveState are the state shared between tagging and grouping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Processor.Utility;
using Lornetec.Docx.Schema.XNames;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Processor.AcceptorSteps
{
    internal static class StructuralMutations
    {
        /// <summary>
        /// Valid children of &lt;w:body&gt;.
        /// </summary>
        private static readonly HashSet<XName> BodyChildren = new HashSet<XName>
        {
            W.p,
            W.tbl,
            W.sdt,
            W.customXml,
            W.del,
            W.ins,
            M.oMath,
            M.oMathPara,
            W.moveTo,
        };

        /// <summary>
        /// Paragraphs are merged before the traversal starts. Each element is then tested against
        /// the numbered branches in turn, and the first branch that matches decides what happens to
        /// it.
        /// </summary>
        internal static void Run(
            XElement documentElement,
            ForwardSweep.PassAResult passA,
            bool hasMoveFrom)
        {
            ReconcileParagraphCounts(documentElement);

            // Post order visits children before their parent, so a row's cells have already been
            // unwrapped or emptied of move content when the row check at step 6 runs.
            foreach (var element in documentElement.PostOrderDescendants(predicate: _ => true)
                                      .BufferOne())
            {
                // 1. Remove any remaining <w:moveFrom> elements.
                if (element.Name == W.moveFrom)
                {
                    element.Remove();
                    continue;
                }

                // 2. Unwrap <w:moveTo> — replace with its children list.
                if (element.Name == W.moveTo)
                {
                    // ToList materializes the children before ReplaceWith changes the tree, so
                    // they take the wrapper's place in their original order.
                    element.ReplaceWith(element.Nodes().ToList());
                    continue;
                }

                // 4. Remove Paragraph-Wrapped Move Content (elements in set A).
                if (passA.ElementsToRemove.Contains(element))
                {
                    element.Remove();
                    continue;
                }

                // 5. SDT Collapse (elements in set B).
                if (element.Name == W.sdt && passA.SdtElementsToCollapse.Contains(element))
                {
                    // Only the sdtContent children survive the collapse, and the sdt's properties
                    // are dropped; an sdt without sdtContent is removed entirely.
                    var sdtContent = element.Element(W.sdtContent);
                    if (sdtContent != null)
                    {
                        element.ReplaceWith(sdtContent.Nodes().ToList());
                    }
                    else
                    {
                        element.Remove();
                    }

                    continue;
                }

                // 5B. Remove illegitimate move-from SDT orphans (elements in set C).
                if (passA.MoveFromSdtElementsToDelete.Contains(element))
                {
                    element.Remove();
                    continue;
                }

                // 6. Move Row Removal, only if w:moveFrom / w:moveFromRangeStart exist.
                if (hasMoveFrom && element.Name == W.tr)
                {
                    // A row whose cells contain only w:tcPr, for example after their moved
                    // paragraphs were removed, has no matching child and is removed; a single w:p
                    // in any cell keeps the row.
                    var cells = element.Descendants(W.tc);
                    // The row goes when none of its cells holds any block-level content.
                    if (!cells.Any(tc => tc.Elements().Any(tcc => BodyChildren.Contains(tcc.Name))))
                        element.Remove();
                }
            }
        }

        /// <summary>
        /// Tag each direct child of every block-level content container with the first
        /// paragraph (or nested container) it holds and with its preceding sibling.
        /// A child is moved-from content when that paragraph has a moveFromRangeStart but
        /// no moveFromRangeEnd, or, for a paragraph, when its preceding sibling's paragraph
        /// has. Consecutive children with the same state are grouped (order preserved), and
        /// each moved-from group of two or more children is merged into its first paragraph.
        /// </summary>
        private static void ReconcileParagraphCounts(XElement documentElement)
        {
            // DescendantsAndSelf yields containers in document order, so an outer container is
            // tagged before any nested one. A nested container already annotated as a child is
            // then skipped by TagCellChildMoveState's guard, and its own children stay unannotated
            // and count as Original.
            var wvordingParents = documentElement.DescendantsAndSelf()
                .Where(e => ContentClasses.BlockLevelContentContainers.Contains(e.Name))
                .ToList();

            foreach (var parent in wvordingParents)
            {
                TagCellChildMoveState(parent);

                var groups = GroupBySignificance(parent.Elements().ToList());
                // A single Original group means no child is moved-from, so there is nothing to
                // merge.
                if (groups.Count == 1 && groups[0].Significance == LastParagraphState.Original)
                    continue;
                foreach (var g in groups)
                    if (g.Significance == LastParagraphState.Mutable && g.Children.Count >= 2)
                    {
                        // The target is the group's first paragraph, which need not be its first
                        // child. For [tbl, p1, p2], p1 is the target and Skip(1) passes over tbl,
                        // so tbl stays while p2 is merged into p1.
                        var targetP = g.Children.FirstOrDefault(c => c.Name == W.p);
                        if (targetP == null)
                            continue;
                        foreach (var child in g.Children.Skip(1).Where(c => c != targetP))
                        {
                            if (child.Name == W.p)
                            {
                                // Every child of the merged paragraph except its w:pPr moves to
                                // the end of the target. For [p1, p2], p2's runs follow p1's runs,
                                // and p2's paragraph properties are lost.
                                var pProps = child.Elements()
                                    .Where(e => e.Name != W.pPr)
                                    .ToList();
                                foreach (var move in pProps)
                                {
                                    move.Remove();
                                    targetP.Add(move);
                                }
                            }

                            // Remove the child — every branch: w:p / w:tbl /
                            // w:sdt / etc. all vanish once merged into the group.
                            child.Remove();
                        }
                    }
            }
        }

        /// <summary>
        /// Splits children into runs of consecutive equal state. For example, states O, M, M, O
        /// give the groups [O], [M, M] and [O]. A child without an annotation counts as Original.
        /// </summary>
        private static List<ChildGroup> GroupBySignificance(
            List<XElement> elements)
        {
            var groups = new List<ChildGroup>();
            ChildGroup current = null;
            foreach (var childElement in elements)
            {
                var childSig = childElement.Annotation<AnnotationData>();
                var sig = LastParagraphState.Original;

                if (childSig?.MoveState != null)
                {
                    var hasStart = childSig.MoveState.Elements(W.moveFromRangeStart).Any();
                    var hasEnd = childSig.MoveState.Elements(W.moveFromRangeEnd).Any();
                    if (hasStart && !hasEnd)
                        sig = LastParagraphState.Mutable;
                }

                // This applies only to paragraphs, and it reaches just one sibling further. It
                // looks at the previous child's own paragraph, not at whether that child was
                // itself marked through this rule.
                if (sig == LastParagraphState.Original && childSig?.LastPrevious != null)
                {
                    var previousSig = childSig.LastPrevious.Annotation<AnnotationData>();
                    if (previousSig?.MoveState != null && childElement.Name == W.p)
                    {
                        var hasStart = previousSig.MoveState.Elements(W.moveFromRangeStart).Any();
                        var hasEnd = previousSig.MoveState.Elements(W.moveFromRangeEnd).Any();
                        if (hasStart && !hasEnd)
                            sig = LastParagraphState.Mutable;
                    }
                }

                if (current == null || current.Significance != sig)
                {
                    current = new ChildGroup { Significance = sig };
                    groups.Add(current);
                }

                current.Children.Add(childElement);
            }
            return groups;
        }

        /// <summary>
        /// The search stops at the first w:p, w:tc or w:txbxContent in document order. When a cell
        /// or text box comes first, MoveState is null, so paragraphs inside tables or text boxes
        /// never mark their top-level child. The guard skips containers already tagged as another
        /// container's child.
        /// </summary>
        private static void TagCellChildMoveState(XElement container)
        {
            if (container.Annotation<AnnotationData>() != null)
            {
                return;
            }

            XElement prev = null;
            foreach (var cellChild in container.Elements())
            {
                var moveFrom = cellChild.DescendantsAndSelf()
                    .FirstOrDefault(e => e.Name == W.p || e.Name == W.tc || e.Name == W.txbxContent);
                if (moveFrom != null)
                {
                    if (moveFrom.Name == W.tc || moveFrom.Name == W.txbxContent)
                        moveFrom = null;
                }

                var sigData = new AnnotationData
                {
                    LastPrevious = prev,
                    MoveState = moveFrom,
                };
                cellChild.AddAnnotation(sigData);
                prev = cellChild;
            }
        }

        /// <summary>
        /// Mutable marks moved-from children that may be merged; Original marks everything else.
        /// </summary>
        private enum LastParagraphState
        {
            Original,
            Mutable,
        }

        private class ChildGroup
        {
            public LastParagraphState Significance;
            public List<XElement> Children;

            public ChildGroup()
            {
                Children = new List<XElement>();
            }
        }

        /// <summary>
        /// LastPrevious is the preceding sibling in the same container, null for the first child;
        /// MoveState is the child's first paragraph, or null.
        /// </summary>
        private class AnnotationData
        {
            public XElement LastPrevious;
            public XElement MoveState;
        }
    }
}
