/*
 * Turns each hyperlink element into one diff atom, and turns difference atoms back into hyperlink
 * diff elements. The atom's character stands for the link's match key. Equal keys reuse the
 * character stored in this instance's map, so the diff treats those links as equal. A new key
 * draws the next special character from the manager.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Hyperlinks;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;
namespace Lornetec.Docx.Compare.Codecs
{
	internal class HyperlinkCodec : IXElementCodec
	{
		private readonly Dictionary<string, char> hyperlinkMap;

		private readonly SpecialCharacterManager characterManager;

		public HyperlinkCodec(SpecialCharacterManager characterManager)
		{
			this.characterManager = characterManager;
			hyperlinkMap = new Dictionary<string, char>();
		}

		public IEnumerable<Lornetec.Docx.Compare.Diff.Atom.Atom> Encode(XElementCodecCore codecCore, IReadOnlyXElement element, Stack<IReadOnlyXElement> ancestors, IReadOnlyDocxPart part)
		{
			Assert.That(element.Name == XNames.W.hyperlink, "element.Name == W.hyperlink");
			// The element is pushed before the atom is built so that its ancestor chain includes
			// the hyperlink. Because this is an iterator, the pop runs only when enumeration
			// resumes past the yield.
			ancestors.Push(element);
			char c = Encode(element, part);
			yield return Lornetec.Docx.Compare.Diff.Atom.Atom.From(c, element, ancestors);
			ancestors.Pop();
		}

		public IEnumerable<IDiffElement> Decode(XElementCodecCore codecCore, IEnumerable<IDifferenceAtom> dAtoms, int depth)
		{
			return from atom in dAtoms
				select DiffHyperlink.From(atom.LeftAtom?.Element, atom.RightAtom?.Element, atom.ChangeType);
		}

		private char Encode(IReadOnlyXElement element, IReadOnlyDocxPart part)
		{
			string hyperlinkMatchKey = HyperlinkUtils.GetHyperlinkMatchKey(element, part);
			if (hyperlinkMap.TryGetValue(hyperlinkMatchKey, out var value))
			{
				return value;
			}
			return hyperlinkMap[hyperlinkMatchKey] = characterManager.GetNextSpecialCharacter<HyperlinkCodec>();
		}
	}
}
