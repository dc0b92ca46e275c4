/*
 * Encodes each inline numbering element as one atom and decodes difference atoms into inline
 * numbering diff elements. The atom carries a character reserved once in the constructor. Because
 * that character never varies, any two inline numbering elements compare equal whatever their
 * content.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;
namespace Lornetec.Docx.Compare.Codecs
{
	internal class InlineNumberingCodec : IXElementCodec
	{
		private readonly char uniqueToken;

		public InlineNumberingCodec(SpecialCharacterManager characterManager)
		{
			uniqueToken = characterManager.GetNextSpecialCharacter<InlineNumberingCodec>();
		}

		public IEnumerable<Lornetec.Docx.Compare.Diff.Atom.Atom> Encode(XElementCodecCore codecCore, IReadOnlyXElement element, Stack<IReadOnlyXElement> ancestors, IReadOnlyDocxPart part)
		{
			Assert.That(element.Name == DR.inlineNumbering, "element.Name == DR.inlineNumbering");
			ancestors.Push(element);
			// The ancestors stack holds the element while the atom is built, and it is popped only
			// when enumeration resumes past this yield.
			yield return Lornetec.Docx.Compare.Diff.Atom.Atom.From(uniqueToken, element, ancestors);
			ancestors.Pop();
		}

		public IEnumerable<IDiffElement> Decode(XElementCodecCore codecCore, IEnumerable<IDifferenceAtom> dAtoms, int depth)
		{
			return from a in dAtoms
				select DiffInlineNumbering.From(a);
		}
	}
}
