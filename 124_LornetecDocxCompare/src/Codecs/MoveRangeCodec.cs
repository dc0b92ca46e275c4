/*
 * Only decodes move range difference atoms into move range elements, because Encode always throws.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Format;
using Lornetec.Xml;
namespace Lornetec.Docx.Compare.Codecs
{
	internal class MoveRangeCodec : IXElementCodec
	{
		public IEnumerable<Lornetec.Docx.Compare.Diff.Atom.Atom> Encode(XElementCodecCore codecCore, IReadOnlyXElement element, Stack<IReadOnlyXElement> ancestors, IReadOnlyDocxPart part)
		{
			// Encode is not an iterator, so it throws as soon as it is called.
			throw new System.NotSupportedException("Move ranges are not encoded by this codec.");
		}

		public IEnumerable<IDiffElement> Decode(XElementCodecCore codecCore, IEnumerable<IDifferenceAtom> dAtoms, int depth)
		{
			// Each atom must be a MoveRangeAtom, or the cast throws when the result is enumerated.
			return from a in dAtoms.Cast<MoveRangeAtom>()
				select MoveRange.From(a.XName, a.MoveName, a.MoveId);
		}
	}
}
