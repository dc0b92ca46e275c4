/*
 * Encodes a table cell element as one atom holding a character drawn from the special character
 * manager, and decodes each compared atom into a table cell diff element. The same character
 * serves every cell, so the cell's contents play no part in the atom this codec emits.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;
using static Lornetec.Docx.Schema.XNames.W;

namespace Lornetec.Docx.Compare.Codecs
{
    internal class TableCellCodec : IXElementCodec
    {
        private readonly char CellRepresentor;

        public TableCellCodec(SpecialCharacterManager characterManager)
        {
            CellRepresentor = characterManager.GetNextSpecialCharacter<TableCellCodec>();
        }

        public IEnumerable<Atom> Encode(
            XElementCodecCore codecCore,
            IReadOnlyXElement element,
            Stack<IReadOnlyXElement> ancestors,
            IReadOnlyDocxPart part)
        {
            // Because Encode is an iterator, this check and the push run only when the result is
            // first enumerated, not when Encode is called.
            Assert.That(element.Name == tc, $"Expected {tc} element.");
            ancestors.Push(element);

            yield return Atom.From(CellRepresentor, element, ancestors);
            ancestors.Pop();
        }

        public IEnumerable<IDiffElement> Decode(
            XElementCodecCore codecCore,
            IEnumerable<IDifferenceAtom> dAtoms,
            int depth)
        {
            // A side with no atom passes null through the ?. operator rather than throwing, so
            // one-sided changes still produce a diff element.
            return dAtoms.Select(atom => DiffTableCell.From(
                atom.LeftAtom?.Element,
                atom.RightAtom?.Element,
                atom.ChangeType,
                tc));
        }
    }
}
