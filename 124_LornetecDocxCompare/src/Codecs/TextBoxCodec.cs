/*
 * Encodes w:drawing elements that hold text box contents as one marker atom each, and decodes
 * difference atoms into DiffTextBox elements. The marker depends on how many w:txbxContent
 * descendants the drawing has. Drawings with equal counts share a char and compare as equal in the
 * diff, while different counts get distinct chars. The count-to-marker map lives in the instance
 * and fills up across Encode calls, so the order in which counts are first seen decides which char
 * each count gets.
 */
using System.Collections.Generic;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;
using System;
using System.Linq;

namespace Lornetec.Docx.Compare.Codecs
{
    /// <summary>
    /// Encoder/Decoder for <c>w:drawing</c> elements containing text boxes.
    /// </summary>
    internal class TextBoxCodec : IXElementCodec
    {
        private readonly SpecialCharacterManager CharacterManager;

        /// <summary>
        /// Maps number of contained textboxes to special character.
        /// Different <c>w:drawing</c> elements may have textboxes with
        /// different amounts of contents, so we need to map all of them
        /// to an appropriate marker.
        /// </summary>
        private readonly Dictionary<int, char> DrawingTextBoxMarkers;

        public TextBoxCodec(SpecialCharacterManager characterManager)
        {
            DrawingTextBoxMarkers = new Dictionary<int, char>();
            CharacterManager = characterManager;
        }

        public IEnumerable<Atom> Encode(
            XElementCodecCore codecCore,
            IReadOnlyXElement element,
            Stack<IReadOnlyXElement> ancestors,
            IReadOnlyDocxPart part)
        {
            Assert.That(element.Name == XNames.W.drawing, "element.Name == W.drawing");
            // Encode expects the caller to route only drawings with text box contents here.
            Assert.That(DrawingUtils.HasTextBoxContents(element), "DrawingUtils.HasTextBoxContents(element)");

            // Pushing the drawing first puts it on the atom's ancestor stack; the pop restores the
            // stack for the caller.
            ancestors.Push(element);

            var marker = GetMarker(element);
            yield return Atom.From(marker, element, ancestors);

            ancestors.Pop();
        }

        public IEnumerable<IDiffElement> Decode(
            XElementCodecCore codecCore,
            IEnumerable<IDifferenceAtom> dAtoms,
            int depth)
            => dAtoms.Select(DiffTextBox.From);

        /// <summary>
        /// Example: a first drawing with 2 text boxes takes a new char A; a later drawing with 2
        /// reuses A; one with 1 takes a new char B.
        /// </summary>
        private char GetMarker(IReadOnlyXElement element)
        {
            int textBoxCount = element.Descendants(XNames.W.txbxContent).Count();

            if (DrawingTextBoxMarkers.TryGetValue(textBoxCount, out var marker))
                return marker;

            marker = CharacterManager.GetNextSpecialCharacter<TextBoxCodec>();
            // Storing the new char keeps later drawings with this count on the same marker.
            DrawingTextBoxMarkers[textBoxCount] = marker;

            return marker;
        }
    }
}
