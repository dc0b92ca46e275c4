/*
 * Emits a DR.smartTagStart marker for a smart tag. It holds the left and right ids, the source
 * element's remaining attributes and its w:smartTagPr, each taken from the right side when that
 * side exists.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements
{
    internal class DiffSmartTagStart : DiffElement
    {
        private DiffSmartTagStart(IEnumerable<IDiffElement> children, IReadOnlyXElement leftParent, IReadOnlyXElement rightParent, ChangeType changeType)
            : base(children, leftParent, rightParent, changeType)
        {
        }

        public static DiffSmartTagStart From(IDifferenceAtom atom)
        {
            return new DiffSmartTagStart(null, atom.LeftAtom?.Element, atom.RightAtom?.Element, atom.ChangeType);
        }

        protected override XElement ToXElement(ComparisonState state)
        {
            string? leftId = LeftParent?.Attribute(DR.sdtId).Value;
            var leftIdAttr = leftId != null ? new XAttribute(DR.sdtIdLeft, leftId) : null;

            string? rightId = RightParent?.Attribute(DR.sdtId).Value;
            var rightIdAttr = rightId != null ? new XAttribute(DR.sdtIdRight, rightId) : null;

            // Attributes come from the right element when it exists and from the left otherwise.
            // They are never combined from both.
            IEnumerable<IReadOnlyXAttribute>? attributesToCopy = RightParent?.Attributes() ?? LeftParent?.Attributes();
            // Don't copy the "id" attribute as it's not valid in the SmartTag element
            attributesToCopy = attributesToCopy?.Where(a => a.Name != DR.sdtId);

            // w:smartTagPr follows the same right-first rule. It can come from a different side
            // than the attributes only when the right element exists but has no w:smartTagPr.
            var smartTagPr = RightParent?.Element(XNames.W.smartTagPr) ?? LeftParent?.Element(XNames.W.smartTagPr);

            // With neither side present, the attribute list, smartTagPr and both id attributes are
            // all null.
            return new XElement(DR.smartTagStart, leftIdAttr, rightIdAttr, attributesToCopy, smartTagPr);
        }
    }
}
