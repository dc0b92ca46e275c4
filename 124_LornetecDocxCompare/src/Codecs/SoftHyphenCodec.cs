/*
 * Encodes a soft-hyphen element as one atom carrying a special character that the character
 * manager reserves for this codec. Decode turns each difference atom into one DiffSoftHyphen.
 */
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Docx.Compare.Codecs
{
    internal class SoftHyphenCodec : IXElementCodec
    {
        private readonly char character;

        public SoftHyphenCodec(SpecialCharacterManager characterManager)
        {
            // The character is fetched once at construction, so every soft hyphen this instance
            // encodes shares it.
            character = characterManager.GetNextSpecialCharacter<SoftHyphenCodec>();
        }

        public IEnumerable<Atom> Encode(
            XElementCodecCore codecCore,
            IReadOnlyXElement element,
            Stack<IReadOnlyXElement> ancestors,
            IReadOnlyDocxPart part
        )
        {
            Assert.That(element.Name == W.softHyphen, "element.Name == W.softHyphen");

            // The element is pushed first so the atom's ancestor list includes the soft hyphen
            // itself. The pop runs only after the caller enumerates past the single yield.
            ancestors.Push(element);
            yield return Atom.From(character, element, ancestors);
            ancestors.Pop();
        }

        public IEnumerable<IDiffElement> Decode(
            XElementCodecCore codecCore,
            IEnumerable<IDifferenceAtom> dAtoms,
            int depth
        ) => dAtoms.Select(DiffSoftHyphen.From);
    }
}
