/*
 * Encodes a table element as one atom whose character comes from a pre-aligned element lookup,
 * with the codec's own reserved character as the fallback, and decodes compared atoms into table
 * diff elements. The lookup object arrives through the constructor, so its entries, not this
 * codec, decide which character a given table gets.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Codecs
{
    internal class TableCodec
        : IXElementCodec
    {
        private readonly PreAlignedElements mPreAlignedElements;
        private readonly char TableRepresentor;

        public TableCodec(
            SpecialCharacterManager characterManager,
            PreAlignedElements preAlignedElements)
        {
            TableRepresentor = characterManager.GetNextSpecialCharacter<TableCodec>();
            mPreAlignedElements = preAlignedElements;
        }

        public IEnumerable<Atom> Encode(
            XElementCodecCore codecCore,
            IReadOnlyXElement element,
            Stack<IReadOnlyXElement> ancestors,
            IReadOnlyDocxPart part)
        {
            // There is no name check here, unlike the neighbouring codecs, so any element handed
            // in is encoded as a table.
            ancestors.Push(element);

            // TableRepresentor is passed as the default argument, so a table without a pre-aligned
            // entry falls back to the shared table character.
            var c = mPreAlignedElements.GetEncodingCharOrDefault(element, TableRepresentor);
            
            yield return Atom.From(c, element, ancestors);
            ancestors.Pop();
        }

        public IEnumerable<IDiffElement> Decode(
            XElementCodecCore codecCore, 
            IEnumerable<IDifferenceAtom> dAtoms, 
            int depth)
        {
            // codecCore and depth are unused; each difference atom yields exactly one table diff
            // element.
            return dAtoms.Select(atom => DiffTable.From(atom.LeftAtom?.Element, atom.RightAtom?.Element, atom.ChangeType));
        }
    }
}
