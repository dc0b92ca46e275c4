/*
 * Emits a DR.smartTagEnd marker that closes a smart tag in the comparison output, tagged with the
 * left and right source ids.
 */
using System.Collections.Generic;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements
{
    internal class DiffSmartTagEnd : DiffElement
    {
        private DiffSmartTagEnd(IEnumerable<IDiffElement> children, IReadOnlyXElement leftParent, IReadOnlyXElement rightParent, ChangeType changeType)
            : base(children, leftParent, rightParent, changeType)
        {
        }

        public static DiffSmartTagEnd From(IDifferenceAtom atom)
        {
            return new DiffSmartTagEnd(null, atom.LeftAtom?.Element, atom.RightAtom?.Element, atom.ChangeType);
        }

        protected override XElement ToXElement(ComparisonState state)
        {
            // Ids are read from the same DR.sdtId attribute the content-control markers use and
            // written as DR.sdtIdLeft and DR.sdtIdRight. A side that is absent yields a null
            // attribute.
            string? leftId = LeftParent?.Attribute(DR.sdtId).Value;
            var leftIdAttr = leftId != null ? new XAttribute(DR.sdtIdLeft, leftId) : null;

            string? rightId = RightParent?.Attribute(DR.sdtId).Value;
            var rightIdAttr = rightId != null ? new XAttribute(DR.sdtIdRight, rightId) : null;

            return new XElement(DR.smartTagEnd, leftIdAttr, rightIdAttr);
        }
    }
}
