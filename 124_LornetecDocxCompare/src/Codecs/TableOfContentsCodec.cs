/*
 * Encodes a whole table-of-contents element as a single atom, without encoding its children here,
 * and decodes each compared atom into a table-of-contents diff element. The atom's character is
 * requested once, passing 'ꌞ' to the manager, and reused for every such element.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Codecs
{
    internal class TableOfContentsCodec : IXElementCodec
    {
        private readonly char TOCRepresentor;

        public TableOfContentsCodec(SpecialCharacterManager characterManager)
        {
            TOCRepresentor = characterManager.GetNextSpecialCharacter<TableOfContentsCodec>('ꌞ');
        }

        public IEnumerable<Atom> Encode(
            XElementCodecCore codecCore,
            IReadOnlyXElement element,
            Stack<IReadOnlyXElement> ancestors,
            IReadOnlyDocxPart part)
        {
            // Like the push below, this check runs lazily, on first enumeration of the result.
            Assert.That(element.Name == @Lornetec.Docx.Schema.DR.tableOfContents, "element.Name == DR.tableOfContents");
            ancestors.Push(element);

            yield return Atom.From(TOCRepresentor, element, ancestors);
            ancestors.Pop();
        }

        public IEnumerable<IDiffElement> Decode(
            XElementCodecCore codecCore,
            IEnumerable<IDifferenceAtom> dAtoms,
            int depth)
        {
            // The method group hands each whole difference atom to DiffTableOfContents.From,
            // unlike the other codecs, which unpack the left and right elements first.
            return dAtoms.Select(DiffTableOfContents.From);
        }
    }
}
