/*
 * Turns each w:tr row element into a single marker atom for the character-level diff, and turns
 * the diff's difference atoms back into row diff elements. The marker char is fetched once per
 * codec instance from the SpecialCharacterManager, so every row encoded by that instance carries
 * the same char. Encode and Decode share no state beyond that marker.
 */
using System.Collections.Generic;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;
using System.Linq;

namespace Lornetec.Docx.Compare.Codecs
{
    internal class TableRowCodec : IXElementCodec
    {
        private readonly char RowMarker;

        public TableRowCodec(SpecialCharacterManager characterManager)
        {
            RowMarker = characterManager.GetNextSpecialCharacter<TableRowCodec>();
        }

        public IEnumerable<Atom> Encode(
            XElementCodecCore codecCore,
            IReadOnlyXElement element,
            Stack<IReadOnlyXElement> ancestors,
            IReadOnlyDocxPart part)
        {
            Assert.That(element.Name == XNames.W.tr, $"Expected {XNames.W.tr} element.");

            // The row is pushed before the atom is built, so the atom's ancestor stack includes
            // the row itself; the pop afterwards restores the caller's stack for sibling elements.
            ancestors.Push(element);

            yield return Atom.From(RowMarker, element, ancestors);

            ancestors.Pop();
        }

        public IEnumerable<IDiffElement> Decode(
            XElementCodecCore codecCore,
            IEnumerable<IDifferenceAtom> dAtoms,
            int depth)
        {
            // One DiffTableRow per difference atom; when a side has no atom, null is passed as
            // that side's element.
            return dAtoms.Select(atom => DiffTableRow.From(
                atom.LeftAtom?.Element,
                atom.RightAtom?.Element,
                atom.ChangeType,
                XNames.W.tr
            ));
        }
    }
}
