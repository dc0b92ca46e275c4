/*
 * Wraps XElementCodecCore as the entry point. Encode lazily streams the atoms of the given
 * element's direct children in document order, and Decode starts the core's grouping at depth
 * zero.
 */
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Codecs;

internal class XElementCodec
{
	private readonly XElementCodecCore codecCore;

	public XElementCodec(
		SpecialCharacterManager characterManager,
		DocxCompareConfig config,
		PreAlignedElements preAlignedElements,
		CancellationToken? cancellationToken
	)
	{
		this.codecCore = new XElementCodecCore(characterManager, config, preAlignedElements, cancellationToken);
	}

	public IEnumerable<Atom> Encode(IReadOnlyXElement element, IReadOnlyDocxPart part)
	{
		// One empty ancestor stack is created per call and the same instance is passed to the
		// encoding of every child.
		var ancestors = new Stack<IReadOnlyXElement>();
		foreach (var child in element.Elements())
		{
			foreach (var atom in codecCore.Encode(child, ancestors, part))
				yield return atom;
		}
	}

	public IEnumerable<IDiffElement> Decode(IEnumerable<IDifferenceAtom> dAtoms)
	{
		return codecCore.Decode(dAtoms, depth: 0);
	}
}
