/*
 * Emits the start marker of a content control as a DR.sdtStart element. It holds the left and
 * right ids and one copy of the control's w:sdtPr, with any data binding removed.
 */
using System.Collections.Generic;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements
{
    internal class DiffSdtStart : DiffElement
    {
        private DiffSdtStart(IEnumerable<IDiffElement> children, IReadOnlyXElement leftParent, IReadOnlyXElement rightParent, ChangeType changeType)
            : base(children, leftParent, rightParent, changeType)
        {
        }

        public static DiffSdtStart From(IDifferenceAtom atom)
        {
            return new DiffSdtStart(null, atom.LeftAtom?.Element, atom.RightAtom?.Element, atom.ChangeType);
        }

        protected override XElement ToXElement(ComparisonState state)
        {
            string? leftId = LeftParent?.Attribute(DR.sdtId).Value;
            var leftIdAttr = leftId != null ? new XAttribute(DR.sdtIdLeft, leftId) : null;

            string? rightId = RightParent?.Attribute(DR.sdtId).Value;
            var rightIdAttr = rightId != null ? new XAttribute(DR.sdtIdRight, rightId) : null;

            // The right side's properties win when present, and the left side's are used only as a
            // fallback. The two are not merged.
            var sdtPr = RightParent?.Element(XNames.W.sdtPr) ?? LeftParent?.Element(XNames.W.sdtPr);

            // Remove any dataBinding elements, we don't need them for the diff
            if (sdtPr?.Element(XNames.W.dataBinding) != null)
            {
                sdtPr = sdtPr.Clone();
                ((XElement)sdtPr).Element(XNames.W.dataBinding)?.Remove();
            }

            return new XElement(DR.sdtStart, leftIdAttr, rightIdAttr, sdtPr);
        }
    }
}
