/*
 * Encodes each field instruction text element as one atom and decodes difference atoms into
 * instruction text diff elements. The atom's character is keyed by the element's text after
 * TolerantNormalize. Instructions that normalize to the same string share a character and compare
 * equal, while each new string draws the next special character.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
namespace Lornetec.Docx.Compare.Codecs
{
	internal class InstrTextCodec : IXElementCodec
	{
		private readonly Dictionary<string, char> instrTextMap;

		private readonly SpecialCharacterManager characterManager;

		public InstrTextCodec(SpecialCharacterManager characterManager)
		{
			this.characterManager = characterManager;
			instrTextMap = new Dictionary<string, char>();
		}

		public IEnumerable<Lornetec.Docx.Compare.Diff.Atom.Atom> Encode(XElementCodecCore codecCore, IReadOnlyXElement element, Stack<IReadOnlyXElement> ancestors, IReadOnlyDocxPart part)
		{
			Assert.That(element.Name == XNames.W.instrText, "element.Name == W.instrText");
			ancestors.Push(element);
			char c = Encode(element);
			yield return Lornetec.Docx.Compare.Diff.Atom.Atom.From(c, element, ancestors);
			ancestors.Pop();
		}

		public IEnumerable<IDiffElement> Decode(XElementCodecCore codecCore, IEnumerable<IDifferenceAtom> dAtoms, int depth)
		{
			// The left or right element is null when that side of the difference has no atom.
			return from atom in dAtoms
				select DiffInstrText.From(atom.LeftAtom?.Element, atom.RightAtom?.Element, atom.ChangeType);
		}

		private char Encode(IReadOnlyXElement element)
		{
			string key = element.Value.TolerantNormalize();
			if (instrTextMap.TryGetValue(key, out var value))
			{
				return value;
			}
			return instrTextMap[key] = characterManager.GetNextSpecialCharacter<InstrTextCodec>();
		}
	}
}
