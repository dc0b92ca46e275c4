/*
 * Encodes each numbering element as one atom carrying a single character reserved when the codec
 * is built, so every numbering element maps to the same character. Decode turns difference atoms
 * back into numbering diff elements, one per atom.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Xml;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.Docx.Compare.Codecs
{
    internal class NumberingCodec : IXElementCodec
    {
        private readonly char _numberTagSpecialCharacter;

        private char NumberTagSpecialCharacter => _numberTagSpecialCharacter;

        public NumberingCodec(SpecialCharacterManager characterManager)
        {
            _numberTagSpecialCharacter = characterManager.GetNextSpecialCharacter<NumberingCodec>('⫢');
        }

        public IEnumerable<Atom> Encode(XElementCodecCore codecCore, IReadOnlyXElement element,
            Stack<IReadOnlyXElement> ancestors, IReadOnlyDocxPart part)
        {
            Assert.That(element.Name == DR.numbering);
            // The element stays on top of the ancestor stack while its atom is built. It is popped
            // only when the caller enumerates past the single atom.
            ancestors.Push(element);

            var numberingAtom = Atom.From(NumberTagSpecialCharacter, element, ancestors);
            yield return numberingAtom;
            
            ancestors.Pop();
        }
        
        public IEnumerable<IDiffElement> Decode(XElementCodecCore codecCore, IEnumerable<IDifferenceAtom> dAtoms, int depth)
        {
            // This is lazy: one DiffNumbering is built per difference atom, and only as the result
            // is enumerated.
            return dAtoms.Select(DiffNumbering.From);
        }
    }
}
