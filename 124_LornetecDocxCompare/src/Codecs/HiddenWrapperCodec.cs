/*
 * Base class for codecs that reduce a whole wrapper element to one atom. A subclass supplies the
 * element name, encoding emits one atom per wrapper, and decoding builds one hidden-wrapper diff
 * element from all the difference atoms it receives.
 */
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Codecs
{
    internal abstract class HiddenWrapperCodec : IXElementCodec
    {
        protected HiddenWrapperCodec(SpecialCharacterManager characterManager, XName wrapperName)
        {
            this.WrapperName = wrapperName;

            // The character is keyed by the runtime subclass type rather than this base class, so
            // each concrete wrapper codec gets its own character.
            this.wrapperCharacter = characterManager.GetNextSpecialCharacter(this.GetType());
        }

        public IEnumerable<Atom> Encode(XElementCodecCore codecCore, IReadOnlyXElement element, Stack<IReadOnlyXElement> ancestors, IReadOnlyDocxPart part)
        {
            Assert.That(element.Name == this.WrapperName, "element.Name == WrapperName");

            ancestors.Push(element);

            yield return Atom.From(this.wrapperCharacter, element, ancestors);

            ancestors.Pop();
        }

        public IEnumerable<IDiffElement> Decode(XElementCodecCore codecCore, IEnumerable<IDifferenceAtom> dAtoms, int depth)
        {
            // All the atoms are folded into a single element, and depth is not used.
            yield return DiffHiddenWrapper.From(this.WrapperName, dAtoms);
        }

        private XName WrapperName { get; }

        private char wrapperCharacter { get; }
    }
}
