/*
 * Encodes each DR.whitespaceLong element as one atom holding a marker char and decodes every
 * difference atom into a DiffWhitespace. The marker is taken from the SpecialCharacterManager
 * once, in the constructor, so all long whitespace elements encoded by one instance share it and
 * match each other in the diff.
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
    /// <summary>
    /// Encoder/Decoder for long whitespace elements.
    /// </summary>
    internal class WhitespaceLongCodec : IXElementCodec
    {
        private readonly char Marker;

        public WhitespaceLongCodec(SpecialCharacterManager characterManager)
        {
            // The '⏤' char is passed to the manager; the char actually used is whatever the
            // manager returns.
            Marker = characterManager.GetNextSpecialCharacter<WhitespaceLongCodec>('⏤');
        }

        public IEnumerable<Atom> Encode(
            XElementCodecCore codecCore,
            IReadOnlyXElement element,
            Stack<IReadOnlyXElement> ancestors,
            IReadOnlyDocxPart part)
        {
            Assert.That(element.Name == DR.whitespaceLong, "element.Name == DR.whitespaceLong");

            // The element goes on the ancestor stack for the atom and comes off again so the
            // caller's stack is unchanged.
            ancestors.Push(element);

            yield return Atom.From(Marker, element, ancestors);

            ancestors.Pop();
        }

        public IEnumerable<IDiffElement> Decode(
            XElementCodecCore codecCore,
            IEnumerable<IDifferenceAtom> dAtoms,
            int depth)
            => dAtoms.Select(DiffWhitespace.From);
    }
}
