/*
 * Turns one difference atom over a numbering definition into output XML. From keeps only the left
 * and right elements and the change type, with no children. ToXElements parses each side that is
 * present into a NumberingInstance and lets NumberingDifference build the resulting elements.
 */
using System;
using System.Collections.Generic;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Format.Numbering;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements
{
    internal class DiffNumbering : DiffElement
    {
        // Constructor used in From(diff atom) method below
        private DiffNumbering(IEnumerable<IDiffElement>? children, IReadOnlyXElement? leftParent, IReadOnlyXElement? rightParent, ChangeType changeType)
            : base(children, leftParent, rightParent, changeType)
        {
        }
        
        public static DiffNumbering From(IDifferenceAtom dAtom)
        {
            // This Diff only has top-level element for its subtree, so children remains null
            return new DiffNumbering(children: null, dAtom.LeftAtom?.Element, dAtom.RightAtom?.Element, dAtom.ChangeType);
        }

        protected override XElement ToXElement(ComparisonState state)
        {
            throw new NotImplementedException();
        }

        public override IEnumerable<XElement> ToXElements(ComparisonState state)
        {
            // A missing side, as with an insert or a delete, stays null, and NumberingDifference
            // receives the pair as it is.
            var left = LeftParent != null ? NumberingInstance.From(LeftParent) : null;
            var right = RightParent != null ? NumberingInstance.From(RightParent) : null;

            var numberingDiff = new NumberingDifference
            {
                Left = left, 
                Right = right
            };
            
            return numberingDiff.ToXElements();
        }
    }
}
