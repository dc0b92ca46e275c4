/*
 * Wraps the output of already-built diff children in one w:del element that carries the revision
 * attributes from the comparison configuration. The change type is always Delete, and no parent
 * elements are kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements
{
    // 
    // Represents a w:del element.
    //
    internal class Del : DiffElement
    {
        private Del (IEnumerable<IDiffElement> children,
                     IReadOnlyXElement leftParent,
                     IReadOnlyXElement rightParent)
            : base (children, leftParent, rightParent, ChangeType.Delete)
        {
        }

        /// <summary>
        /// Both parents are null because the element is defined only by its children.
        /// </summary>
        public static Del From (IEnumerable<IDiffElement> children)
        {
            return new Del(children: children,
                           leftParent: null,
                           rightParent: null);
        }

        protected override XElement ToXElement (ComparisonState state)
        {
            throw new NotSupportedException();
        }

        public override IEnumerable<XElement> ToXElements (ComparisonState state)
        {
            // The child outputs are materialized once so that the emptiness check and the new
            // element use the same elements.
            List<XElement> revisedChildren = Children.SelectMany(c => c.ToXElements(state)).ToList();

            // If no child produces output, no empty w:del is emitted.
            if (revisedChildren.Any())
            {
                yield return new XElement(XNames.W.del,
                                                      state.ConfigHelper.GetRevisionAttributes(),
                                                      revisedChildren);
            }
        }
    }
}
