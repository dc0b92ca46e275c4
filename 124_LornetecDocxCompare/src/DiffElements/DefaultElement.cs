/*
 * Wraps one difference atom's left and right elements, with no children, and copies only the
 * right-side element into the output. An atom that exists only on the left produces nothing.
 */
using System;
using System.Collections.Generic;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements
{
    // 
    // Represents a w:* element.
    //
    internal class DefaultElement : DiffElement
    {
        private DefaultElement(IEnumerable<IDiffElement> children,
                               IReadOnlyXElement leftParent,
                               IReadOnlyXElement rightParent,
                               ChangeType changeType)
            : base (children, leftParent, rightParent, changeType)
        {
        }

        /// <summary>
        /// The null-conditional reads let either side be absent. For example, a pure insert has no
        /// left atom and gives a null leftParent.
        /// </summary>
        public static DefaultElement From (IDifferenceAtom dAtom)
        {
            var leftElement = dAtom.LeftAtom?.Element;
            var rightElement = dAtom.RightAtom?.Element;
            var changeType = dAtom.ChangeType;

            return new DefaultElement(children: null,
                                      leftParent: leftElement,
                                      rightParent: rightElement,
                                      changeType: changeType);
        }

        /// <summary>
        /// Output is built only through ToXElements, so this single-element form is not supported.
        /// </summary>
        protected override XElement ToXElement (ComparisonState state)
        {
            throw new NotSupportedException();
        }

        public override IEnumerable<XElement> ToXElements (ComparisonState state)
        {
            // A left-only element yields an empty sequence, so it simply drops out of the result.
            if (RightParent != null)
            {
                yield return RightParent.Clone();
            }
        }
    }
}
