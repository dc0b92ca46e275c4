/*
 * Encodes an end-of-cell marker element as one atom with its own special character, so cell
 * boundaries take part in the atom sequence, but contributes nothing on decode. The character is
 * requested once, with '⌑' passed to the manager, and shared by every marker atom.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;
using static Lornetec.Docx.Schema.DR;

namespace Lornetec.Docx.Compare.Codecs
{
    internal class TableEndOfCellCodec : IXElementCodec
    {
        private readonly char EndOfCellRepresentor;

        public TableEndOfCellCodec(SpecialCharacterManager characterManager)
        {
            EndOfCellRepresentor = characterManager.GetNextSpecialCharacter<TableEndOfCellCodec>('⌑');
        }

        public IEnumerable<Atom> Encode(
            XElementCodecCore codecCore,
            IReadOnlyXElement element,
            Stack<IReadOnlyXElement> ancestors,
            IReadOnlyDocxPart part)
        {
            Assert.That(element.Name == endOfCell, $"Expected {endOfCell} element.");
            // Pushed so the atom's ancestors include the marker; the Pop runs only once the
            // consumer enumerates past the single atom.
            ancestors.Push(element);

            yield return Atom.From(EndOfCellRepresentor, element, ancestors);
            ancestors.Pop();
        }

        public IEnumerable<IDiffElement> Decode(
            XElementCodecCore codecCore,
            IEnumerable<IDifferenceAtom> dAtoms,
            int depth)
        {
            // Every atom handed in is dropped and dAtoms is never enumerated, so the markers leave
            // no trace in the decoded output.
            return Enumerable.Empty<IDiffElement>();
        }
    }
}
