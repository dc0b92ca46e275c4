/*
 * Encodes each DR.whitespaceShort element as a single plain space atom and decodes each difference
 * atom into a DiffWhitespace. No marker is requested from the SpecialCharacterManager, so this
 * codec holds no state.
 */
using System.Collections.Generic;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;
using System.Linq;

namespace Lornetec.Docx.Compare.Codecs
{
    /// <summary>
    /// Encoder/Decoder for short whitespace elements.
    /// </summary>
    internal class WhitespaceShortCodec : IXElementCodec
    {
        public IEnumerable<Atom> Encode(
            XElementCodecCore codecCore,
            IReadOnlyXElement element,
            Stack<IReadOnlyXElement> ancestors,
            IReadOnlyDocxPart part)
        {
            Assert.That(element.Name == DR.whitespaceShort, "element.Name == DR.whitespaceShort");

            ancestors.Push(element);

            // Because the char is a plain ' ', this atom compares equal to space atoms emitted by
            // TextCodec from w:t text.
            yield return Atom.From(' ', element, ancestors);

            ancestors.Pop();
        }

        public IEnumerable<IDiffElement> Decode(
            XElementCodecCore codecCore,
            IEnumerable<IDifferenceAtom> dAtoms,
            int depth)
            => dAtoms.Select(DiffWhitespace.From);
    }
}
