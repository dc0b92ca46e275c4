/*
 * Groups WordprocessingML element names, plus a few VML and markup-compatibility ones, into fixed
 * lookup sets by role: position markers, character leaves, block and run containers, property
 * elements and their revision counterparts, and field and move-range markup. The sets overlap, so
 * one element can hold several roles; w:commentReference, for instance, sits in
 * ZeroWeightElements, CommentReferences and SubRunContent.
 */
using Lornetec.Xml;

namespace Lornetec.Docx.Schema
{
	public static class MarkupClass
	{
		/// <summary>
		/// Bookmark boundaries and comment anchors; CommentReferences below repeats the three
		/// comment entries.
		/// </summary>
		public static readonly XName[] ZeroWeightElements = new XName[]
		{
			XNames.W.bookmarkStart,
			XNames.W.bookmarkEnd,
			XNames.W.commentRangeStart,
			XNames.W.commentRangeEnd,
			XNames.W.commentReference
		};

		public static readonly XName[] BasicContent = new XName[]
		{
			XNames.W.pPr,
			XNames.W.rPr,
			XNames.W.r,
			XNames.W.t,
			XNames.W.delText,
			XNames.W.br,
			XNames.W.cr,
			XNames.W.tab,
			XNames.W.ptab,
			XNames.W.noBreakHyphen,
			XNames.W.softHyphen,
			XNames.W.sym,
			XNames.W.dayShort,
			XNames.W.monthShort,
			XNames.W.yearShort,
			XNames.W.dayLong,
			XNames.W.monthLong,
			XNames.W.yearLong
		};

		/// <summary>
		/// w:customXml is listed both here and in RunContainers, since in WordprocessingML it can
		/// wrap either block content or runs.
		/// </summary>
		public static readonly XName[] BlockElement = new XName[]
		{
			XNames.W.p,
			XNames.W.tbl,
			XNames.W.sdt,
			XNames.W.customXml,
		};

		/// <summary>
		/// Run children that map to characters: text, field instruction text, tabs, symbols, breaks
		/// and hyphens.
		/// </summary>
		public static readonly XName[] DisplayableLeafElements = new XName[]
		{
			XNames.W.t,
			XNames.W.delText,
			XNames.W.instrText,
			XNames.W.tab,
			XNames.W.ptab,
			XNames.W.sym,
			XNames.W.br,
			XNames.W.cr,
			XNames.W.noBreakHyphen,
			XNames.W.softHyphen
		};

		public static readonly XName[] CommentReferences = new XName[]
		{
			XNames.W.commentReference,
			XNames.W.commentRangeStart,
			XNames.W.commentRangeEnd,
		};

		public static readonly XName[] FieldMarkup = new XName[]
		{
			XNames.W.instrText,
			XNames.W.delInstrText,
			XNames.W.fldChar,
		};

		public static readonly XName[] MoveRangeElements = new XName[]
		{
			XNames.W.moveFromRangeStart,
			XNames.W.moveFromRangeEnd,
			XNames.W.moveToRangeStart,
			XNames.W.moveToRangeEnd,
		};

		public static readonly XName[] StyleElements = new XName[]
		{
			XNames.W.pPr,
			XNames.W.rPr,
			XNames.W.sectPr,
			XNames.W.tblGrid,
			XNames.W.tblPr,
			XNames.W.tblPrEx,
			XNames.W.tcPr,
			XNames.W.trPr,
		};

		/// <summary>
		/// Entries line up by position with StyleElements: index i here holds the Change element
		/// for the property element at index i there, so index 3 pairs w:tblGrid with
		/// w:tblGridChange.
		/// </summary>
		public static readonly XName[] StyleRevisionsElements = new XName[]
		{
			XNames.W.pPrChange,
			XNames.W.rPrChange,
			XNames.W.sectPrChange,
			XNames.W.tblGridChange,
			XNames.W.tblPrChange,
			XNames.W.tblPrExChange,
			XNames.W.tcPrChange,
			XNames.W.trPrChange,
		};

		public static readonly XName[] CellRevisionElements = new XName[]
		{
			XNames.W.cellDel,
			XNames.W.cellIns,
		};

		public static readonly XName[] VmlShapeIds = new XName[]
		{
			XNames.VML.shape,
			XNames.VML.group,
			XNames.VML.rect,
			XNames.VML.oval,
			XNames.VML.roundrect,
		};

		public static readonly XName[] FlowContainers = new XName[]
		{
			XNames.W.body,
			XNames.W.tc,
			XNames.W.txbxContent,
			XNames.W.hdr,
			XNames.W.ftr,
			XNames.W.footnote,
			XNames.W.endnote,
		};

		/// <summary>
		/// Elements that can hold runs directly, from the paragraph itself to inline wrappers such
		/// as hyperlinks, smart tags, simple fields and ruby parts.
		/// </summary>
		public static readonly XName[] RunContainers = new XName[]
		{
			XNames.W.p,
			XNames.W.smartTag,
			XNames.W.hyperlink,
			XNames.W.customXml,
			XNames.W.sdtContent,
			XNames.W.fldSimple,
			XNames.W.dir,
			XNames.W.bdo,
			XNames.W.rt,
			XNames.W.rubyBase,
		};

		/// <summary>
		/// Run-level children other than w:rPr: text and its deleted forms, special characters,
		/// note and comment references, field characters, drawings, and mc:AlternateContent.
		/// </summary>
		public static readonly XName[] SubRunContent = new XName[]
		{
			XNames.W.br,
			XNames.W.t,
			XNames.W.contentPart,
			XNames.W.delText,
			XNames.W.instrText,
			XNames.W.delInstrText,
			XNames.W.noBreakHyphen,
			XNames.W.softHyphen,
			XNames.W.dayShort,
			XNames.W.monthShort,
			XNames.W.yearShort,
			XNames.W.dayLong,
			XNames.W.monthLong,
			XNames.W.yearLong,
			XNames.W.annotationRef,
			XNames.W.footnoteRef,
			XNames.W.endnoteRef,
			XNames.W.separator,
			XNames.W.continuationSeparator,
			XNames.W.sym,
			XNames.W.pgNum,
			XNames.W.cr,
			XNames.W.fldChar,
			XNames.W.ruby,
			XNames.W.footnoteReference,
			XNames.W.endnoteReference,
			XNames.W.commentReference,
			XNames.W.ptab,
			XNames.W.tab,
			XNames.W.@object,
			XNames.W.pict,
			XNames.W.drawing,
			XNames.W.lastRenderedPageBreak,
			XNames.MC.AlternateContent,
		};
	}
}
