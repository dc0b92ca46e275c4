/*
 * Maps each tab element to a single atom holding one reserved character, and maps each compared
 * atom back to a basic tag diff element named tab. The character is taken once at construction and
 * shared by every atom; Encode borrows the caller's ancestors stack and restores it only when
 * fully enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Xml;

using Lornetec.Utilities.NetStandard.Diagnostics;

using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;

using static Lornetec.Docx.Schema.XNames.W;

namespace Lornetec.Docx.Compare.Codecs
{
    internal class TabCodec
        : IXElementCodec
    {
        private readonly char TabRepresentor;

        public TabCodec(SpecialCharacterManager characterManager)
        {
            TabRepresentor = characterManager.TakeOwnershipOfSpecialCharacter<TabCodec>('\t');
        }

        public IEnumerable<Atom> Encode(
            XElementCodecCore codecCore,
            IReadOnlyXElement element,
            Stack<IReadOnlyXElement> ancestors,
            IReadOnlyDocxPart part)
        {
            Assert.That(element.Name == tab, "element.Name == W.tab");
            // Pushed before Atom.From so the atom's ancestor chain ends at the tab itself; because
            // Encode is an iterator, the Pop runs only after the consumer asks for the next item.
            ancestors.Push(element);

            yield return Atom.From(TabRepresentor, element, ancestors);
            ancestors.Pop();
        }

        public IEnumerable<IDiffElement> Decode(
            XElementCodecCore codecCore,
            IEnumerable<IDifferenceAtom> dAtoms,
            int depth)
        {
            return dAtoms.Select(atom => DiffBasicTag.From(atom.LeftAtom?.Element, atom.RightAtom?.Element, atom.ChangeType, tab));
        }
    }
}
