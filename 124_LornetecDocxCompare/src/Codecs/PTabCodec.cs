using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;

using static Lornetec.Docx.Schema.XNames.W;

namespace Lornetec.Docx.Compare.Codecs
{
    /// <summary>
    /// Encodes each w:ptab (absolute position tab) as one marker atom, one character per distinct
    /// normalized element, and decodes its atoms into basic tag records.
    /// </summary>
    internal class PTabCodec : IXElementCodec
    {
        private readonly SpecialCharacterManager characterManager;
        private readonly Dictionary<string, char> keyToCharacter = new Dictionary<string, char>();

        public PTabCodec(SpecialCharacterManager characterManager)
        {
            this.characterManager = characterManager;
        }

        public IEnumerable<Atom> Encode(
            XElementCodecCore codecCore,
            IReadOnlyXElement element,
            Stack<IReadOnlyXElement> ancestors,
            IReadOnlyDocxPart part)
        {
            Assert.That(element.Name == ptab, "element.Name == W.ptab");
            ancestors.Push(element);
            yield return Atom.From(GetCharFor(ElementNormaliser.GetNormalizedXml(element)), element, ancestors);
            ancestors.Pop();
        }

        public IEnumerable<IDiffElement> Decode(
            XElementCodecCore codecCore,
            IEnumerable<IDifferenceAtom> dAtoms,
            int depth)
        {
            return dAtoms.Select(atom => DiffBasicTag.From(atom.LeftAtom?.Element, atom.RightAtom?.Element, atom.ChangeType, ptab));
        }

        private char GetCharFor(string key)
        {
            if (!keyToCharacter.TryGetValue(key, out char c))
            {
                c = characterManager.GetNextSpecialCharacter<PTabCodec>();
                keyToCharacter.Add(key, c);
            }
            return c;
        }
    }
}
