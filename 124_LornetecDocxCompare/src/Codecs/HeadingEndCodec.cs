/*
 * Turns a heading-end marker element into one atom with a reserved character, so heading
 * boundaries take part in matching. Decoding returns nothing, so these markers produce no diff
 * elements.
 */
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Codecs
{
    internal class HeadingEndCodec : IXElementCodec
    {
        public HeadingEndCodec(SpecialCharacterManager characterManager)
        {
            this.headingEndCharacter = characterManager.GetNextSpecialCharacter<HeadingEndCodec>('↠');
        }

        public IEnumerable<Atom> Encode(XElementCodecCore codecCore, IReadOnlyXElement element, Stack<IReadOnlyXElement> ancestors, IReadOnlyDocxPart part)
        {
            Assert.That(element.Name == DR.headingEnd, "element.Name == DR.headingEnd");

            // Pushing the element makes the atom record the marker as its innermost ancestor. It
            // is popped once enumeration moves past the atom.
            ancestors.Push(element);

            yield return Atom.From(this.headingEndCharacter, element, ancestors);

            ancestors.Pop();
        }

        public IEnumerable<IDiffElement> Decode(XElementCodecCore codecCore, IEnumerable<IDifferenceAtom> dAtoms, int depth)
        {
            // The sequence is empty, so any difference atoms passed in are dropped.
            yield break;
        }

        private char headingEndCharacter { get; }
    }
}
