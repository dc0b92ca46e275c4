/*
 * Maps XML element names to codecs that turn a document part into diff atoms and turn compared
 * atoms back into diff elements. Encoding looks up a codec by the element's name and passes this
 * core to it, so a codec can hand elements back to the core. Decode groups atoms by their ancestor
 * type at a given depth and passes each group, with that depth, to the matching codec to rebuild
 * it. Names without a specific codec fall back to the default codec. Paragraph, run, cell, row and
 * table property or grid elements are the exception: they encode to nothing. Several entries
 * depend on config flags, and each lookup checks the optional cancellation token.
 */
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using static Lornetec.Utilities.NetStandard.Extensions.MiscExtensions;

namespace Lornetec.Docx.Compare.Codecs;

internal class XElementCodecCore
{
	private readonly DefaultCodec defaultCodec;
	private readonly Dictionary<XName, IXElementCodec> specificCodecs;
	private readonly HashSet<XName> ignoredCodecs;
	private readonly CancellationToken? CancellationToken;

	public XElementCodecCore(
		SpecialCharacterManager characterManager,
		DocxCompareConfig config,
		PreAlignedElements preAlignedElements,
		CancellationToken? cancellationToken
	)
	{
		// When the token is null, lookups never check for cancellation.
		this.CancellationToken = cancellationToken;
		defaultCodec = new DefaultCodec(characterManager);
		var oMathCodec = new OMathCodec(characterManager);
		var drawingCodec = new DrawingCodec(characterManager, config, defaultCodec);
		IXElementCodec pictCodec = PictCodec.Create(characterManager, config, preAlignedElements, defaultCodec);
		// Some codec instances are shared. oMathCodec serves both oMathPara and oMath, and
		// drawingCodec is also given to AlternateContentCodec, so any state they hold is shared.
		// When CompareImages, CompareFootnotesAndEndnotes or CompareMathEquations is off, the
		// related names map to defaultCodec and are encoded like any unlisted element.
		this.specificCodecs = new Dictionary<XName, IXElementCodec>
		{
			{ XNames.W.p, new ParagraphCodec(characterManager) },
			{ XNames.W.r, new RunCodec() },
			{ XNames.W.t, new TextCodec() },
			{ XNames.W.cr, new CarriageReturnCodec(characterManager, XNames.W.cr) },
			{ XNames.W.br, new BreakCodec(characterManager, XNames.W.br) },
			{ XNames.W.tbl, new TableCodec(characterManager, preAlignedElements) },
			{ XNames.W.tr, new TableRowCodec(characterManager) },
			{ XNames.W.tc, new TableCellCodec(characterManager) },
			{ XNames.W.tab, new TabCodec(characterManager) },
			{ XNames.W.ptab, new PTabCodec(characterManager) },
			{ XNames.W.pict, pictCodec },
			{ XNames.W.@object, config.CompareImages ? new ObjectCodec(characterManager) : defaultCodec },
			{ XNames.W.drawing, drawingCodec },
			{ XNames.W.hyperlink, new HyperlinkCodec(characterManager) },
			{ XNames.W.instrText, new InstrTextCodec(characterManager) },
			{ XNames.W.sym, new BasicTagCodec(characterManager, XNames.W.sym) },
			{ XNames.W.pgNum, new BasicTagCodec(characterManager, XNames.W.pgNum) },
			{ XNames.W.dayShort, new BasicTagCodec(characterManager, XNames.W.dayShort) },
			{ XNames.W.dayLong, new BasicTagCodec(characterManager, XNames.W.dayLong) },
			{ XNames.W.monthShort, new BasicTagCodec(characterManager, XNames.W.monthShort) },
			{ XNames.W.monthLong, new BasicTagCodec(characterManager, XNames.W.monthLong) },
			{ XNames.W.yearShort, new BasicTagCodec(characterManager, XNames.W.yearShort) },
			{ XNames.W.yearLong, new BasicTagCodec(characterManager, XNames.W.yearLong) },
			{ XNames.W.softHyphen, new SoftHyphenCodec(characterManager) },
			{ XNames.W.noBreakHyphen, new BasicTagCodec(characterManager, XNames.W.noBreakHyphen) },
			{ XNames.W.footnoteRef, config.CompareFootnotesAndEndnotes ? new FootnoteRefCodec(characterManager) : defaultCodec },
			{ XNames.W.endnoteRef, config.CompareFootnotesAndEndnotes ? new EndnoteRefCodec(characterManager) : defaultCodec },
			{ XNames.W.footnoteReference, config.CompareFootnotesAndEndnotes ? new FootnoteReferenceCodec(characterManager) : defaultCodec },
			{ XNames.W.endnoteReference, config.CompareFootnotesAndEndnotes ? new EndnoteReferenceCodec(characterManager) : defaultCodec },
			{ XNames.W.commentReference, new CommentCodec(characterManager, XNames.W.commentReference) },
			{ XNames.W.commentRangeStart, new CommentCodec(characterManager, XNames.W.commentRangeStart) },
			{ XNames.W.commentRangeEnd, new CommentCodec(characterManager, XNames.W.commentRangeEnd) },
			{ XNames.W.bookmarkStart, new BookmarkCodec(characterManager, XNames.W.bookmarkStart) },
			{ XNames.W.bookmarkEnd, new BookmarkCodec(characterManager, XNames.W.bookmarkEnd) },
			{ XNames.W.moveFromRangeStart, new MoveRangeCodec() },
			{ XNames.W.moveFromRangeEnd, new MoveRangeCodec() },
			{ XNames.W.moveToRangeStart, new MoveRangeCodec() },
			{ XNames.W.moveToRangeEnd, new MoveRangeCodec() },
			{ XNames.M.oMathPara, config.CompareMathEquations ? oMathCodec : defaultCodec },
			{ XNames.M.oMath, config.CompareMathEquations ? oMathCodec : defaultCodec },
			{ XNames.MC.AlternateContent, new AlternateContentCodec(characterManager, preAlignedElements, drawingCodec) },
			{ XNames.W.dir, new ReadingDirCodec(characterManager) },
			{ XNames.W.bdo, new BdoCodec(characterManager) },
			{ DR.compositeTable, new CompositeTableCodec(characterManager, preAlignedElements) },
			{ DR.numbering, new NumberingCodec(characterManager) },
			{ DR.inlineNumbering, new InlineNumberingCodec(characterManager) },
			{ DR.complexField, new ComplexFieldCodec(characterManager) },
			{ DR.headingStart, new HeadingStartCodec(characterManager) },
			{ DR.headingEnd, new HeadingEndCodec(characterManager) },
			{ DR.endOfCell, new TableEndOfCellCodec(characterManager) },
			{ DR.sdtStart, new SdtStartCodec(characterManager) },
			{ DR.sdtEnd, new SdtEndCodec(characterManager) },
			{ DR.smartTagStart, new SmartTagStartCodec(characterManager) },
			{ DR.smartTagEnd, new SmartTagEndCodec(characterManager) },
			{ DR.watermark, defaultCodec },
			{ DR.coverPage, defaultCodec },
			{ DR.tableOfContents, new TableOfContentsCodec(characterManager) },
			{ DR.whitespaceShort, new WhitespaceShortCodec() },
			{ DR.whitespaceLong, new WhitespaceLongCodec(characterManager) },
			{ DR.hiddenText, new HiddenTextCodec(characterManager) },
			{ DR.hiddenParagraph, new HiddenParagraphCodec(characterManager) },
		};
		// These names make GetSpecificCodec return null instead of the default codec, so Encode
		// produces no atoms for them.
		this.ignoredCodecs = new HashSet<XName>
		{
			XNames.W.pPr,
			XNames.W.rPr,
			XNames.W.tcPr,
			XNames.W.trPr,
			XNames.W.tblPrEx,
			XNames.W.tblGrid,
			XNames.W.tblPr,
		};
	}

	public IEnumerable<Atom> Encode(
		IReadOnlyXElement element,
		Stack<IReadOnlyXElement> ancestors,
		IReadOnlyDocxPart part
	)
	{
		// A null codec falls through to an empty sequence, so an ignored element and everything
		// inside it contribute no atoms.
		return GetSpecificCodec(element.Name)?.Encode(this, element, ancestors, part) ?? Enumerable.Empty<Atom>();
	}

	/// <summary>
	/// Encodes with the default codec no matter what the element's name is, bypassing both the
	/// specific-codec lookup and the ignored set.
	/// </summary>
	public IEnumerable<Atom> EncodeAsDefault(
		IReadOnlyXElement element,
		Stack<IReadOnlyXElement> ancestors,
		IReadOnlyDocxPart part
	)
	{
		return this.defaultCodec.Encode(this, element, ancestors, part);
	}

	public IEnumerable<IDiffElement> Decode(
		IEnumerable<IDifferenceAtom> dAtoms,
		int depth
	)
	{
		// Atoms with AncestorCount not greater than depth have no ancestor at this level and are
		// dropped. Adjacent atoms with the same depth-level ancestor type form one group. For
		// example, at depth 0, atoms whose first ancestors are p, p, tbl, p give three groups (p,
		// tbl, p), and each group is decoded separately by the codec for its type.
		return dAtoms
			.Where(atom => atom.AncestorCount > depth)
			.GroupAdjacentBy(atom => atom.GetAncestorType(depth))
			.SelectMany(group => GetSpecificCodec(group.Key).AssertNotNull().Decode(this, group, depth));
	}

	/// <summary>
	/// Lookup order is the specific codec first, then null for ignored names, then defaultCodec for
	/// everything else. Because the cancellation check runs here, lazy Encode and Decode
	/// enumerations stop at the next element or group lookup once cancellation is requested.
	/// </summary>
	private IXElementCodec GetSpecificCodec(XName elementName)
	{
		this.CancellationToken?.ThrowIfCancellationRequested();
		if (specificCodecs.TryGetValue(elementName, out IXElementCodec codec))
			return codec;
		return ignoredCodecs.Contains(elementName) ? null : this.defaultCodec;
	}
}
