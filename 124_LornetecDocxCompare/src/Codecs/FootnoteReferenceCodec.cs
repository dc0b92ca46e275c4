/*
 * Turns a footnote reference element into one atom with its own reserved character, so the diff
 * treats each reference as a single symbol. Decoding turns the difference atoms back into footnote
 * reference diff elements, one per atom.
 */
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;
using W = Lornetec.Docx.Schema.XNames.W;

namespace Lornetec.Docx.Compare.Codecs
{
    internal class FootnoteReferenceCodec : IXElementCodec
    {
        public FootnoteReferenceCodec(SpecialCharacterManager characterManager)
        {
            // The character is reserved once per instance and keyed by this codec type, so every
            // footnote reference encodes to the same character.
            this.footnoteReferenceCharacter = characterManager.GetNextSpecialCharacter<FootnoteReferenceCodec>();
        }

        public IEnumerable<Atom> Encode(XElementCodecCore codecCore, IReadOnlyXElement element, Stack<IReadOnlyXElement> ancestors, IReadOnlyDocxPart part)
        {
            Assert.That(element.Name == W.footnoteReference, "element.Name == W.footnoteReference");

            // The element stays on the stack while the atom records its ancestry. It is popped
            // afterwards, so the caller's stack is unchanged once enumeration finishes.
            ancestors.Push(element);

            yield return Atom.From(this.footnoteReferenceCharacter, element, ancestors);

            ancestors.Pop();
        }

        public IEnumerable<IDiffElement> Decode(XElementCodecCore codecCore, IEnumerable<IDifferenceAtom> dAtoms, int depth)
        {
            // Materializing the input lets the assertion and the projection each read it without
            // enumerating the source twice.
            var atoms = dAtoms as IReadOnlyList<IDifferenceAtom> ?? dAtoms.ToArray();

            Assert.That(atoms.All(atom => atom.GetAncestorType(depth) == W.footnoteReference), "differenceAtoms.All(atom => atom.GetAncestorType(depth) == W.footnoteReference)");

            return atoms.Select(atom => DiffFootnoteReference.From(atom, depth));
        }

        private char footnoteReferenceCharacter { get; }
    }
}
