/*
 * Emits the end marker of a content control as a DR.sdtEnd element tagged with the control's id
 * from each side that has one.
 */
using System.Collections.Generic;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements
{
    internal class DiffSdtEnd : DiffElement
    {
        private DiffSdtEnd(IEnumerable<IDiffElement> children, IReadOnlyXElement leftParent, IReadOnlyXElement rightParent, ChangeType changeType)
            : base(children, leftParent, rightParent, changeType)
        {
        }

        public static DiffSdtEnd From(IDifferenceAtom atom)
        {
            return new DiffSdtEnd(null, atom.LeftAtom?.Element, atom.RightAtom?.Element, atom.ChangeType);
        }

        protected override XElement ToXElement(ComparisonState state)
        {
            // An absent side leaves the id null, so the matching attribute is null. A control
            // found only in the right document therefore carries just DR.sdtIdRight.
            string? leftId = LeftParent?.Attribute(DR.sdtId).Value;
            var leftIdAttr = leftId != null ? new XAttribute(DR.sdtIdLeft, leftId) : null;

            string? rightId = RightParent?.Attribute(DR.sdtId).Value;
            var rightIdAttr = rightId != null ? new XAttribute(DR.sdtIdRight, rightId) : null;

            return new XElement(DR.sdtEnd, leftIdAttr, rightIdAttr);
        }
    }
}
